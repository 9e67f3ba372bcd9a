using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Forwards each lifecycle step to the application services that implement
    /// <see cref="IExecutionApplicationService"/>, in the order of their registration.
    /// </summary>
    internal sealed class ExecutionApplicationServiceManager : IExecutionApplicationServiceManager
    {
        private readonly IExecutionApplication application;
        private readonly ExecutionApplicationConfiguration configuration;
        private IReadOnlyList<IExecutionApplicationService> services;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutionApplicationServiceManager"/> class.
        /// </summary>
        /// <param name="application">The application that gives the services.</param>
        /// <param name="configuration">The configuration that registers them.</param>
        public ExecutionApplicationServiceManager(IExecutionApplication application, ExecutionApplicationConfiguration configuration)
        {
            ValidationHelper.IsNotNull(application, nameof(application));
            ValidationHelper.IsNotNull(configuration, nameof(configuration));

            this.application = application;
            this.configuration = configuration;
        }

        /// <summary>
        /// Gets the services, resolved from the application on first use.
        /// </summary>
        private IReadOnlyList<IExecutionApplicationService> Services =>
            this.services ??= this.configuration.ServicesType
                .Where(service => typeof(IExecutionApplicationService).IsAssignableFrom(service.Instance?.GetType() ?? service.ImplementationType))
                .Select(service => (IExecutionApplicationService)this.application.TryGetService(service.ContractType))
                .Distinct()
                .ToArray();

        /// <inheritdoc />
        public void Loading(IExecutionApplicationServiceLoadingContext context)
        {
            ValidationHelper.IsNotNull(context, nameof(context));

            foreach (IExecutionApplicationService service in this.Services)
            {
                service.Loading(context);
            }
        }

        /// <inheritdoc />
        public void Loaded(IExecutionApplicationServiceLoadedContext context)
        {
            ValidationHelper.IsNotNull(context, nameof(context));

            foreach (IExecutionApplicationService service in this.Services)
            {
                service.Loaded(context);
            }
        }

        /// <inheritdoc />
        public void Starting(IExecutionApplicationServiceStartingContext context)
        {
            ValidationHelper.IsNotNull(context, nameof(context));

            foreach (IExecutionApplicationService service in this.Services)
            {
                service.Starting(context);
            }
        }
    }
}
