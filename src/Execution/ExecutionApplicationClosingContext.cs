/*
 * Context handed to modules at application closing: it exposes the application and its entity
 * store, and forwards service lookups to the application.
 */
using System;

namespace FendaVia.Em2s.Execution
{
    internal sealed class ExecutionApplicationClosingContext : IExecutionApplicationModuleClosingContext, IServiceProvider
    {
        public ExecutionApplicationClosingContext(IExecutionApplication application)
        {
            ValidationHelper.IsNotNull(application, nameof(application));
            Application = application;
            // The entity store is looked up once at construction and then held for the life of the
            // context.
            EntityStore = ((IServiceProvider)application).GetService<IEntityStore>();
        }

        public IExecutionApplication Application { get; }

        public IEntityStore EntityStore { get; }

        public object TryGetService(Type serviceType)
        {
            return ((IServiceProvider)Application).TryGetService(serviceType);
        }
    }
}
