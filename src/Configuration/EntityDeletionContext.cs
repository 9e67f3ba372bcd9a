/*
 * Context for entity deletion that holds no data of its own; each service lookup goes straight to
 * the provider it was built with.
 */
namespace FendaVia.Em2s.Configuration
{
    public class EntityDeletionContext : IServiceProvider
    {
        private readonly IServiceProvider serviceProvider;

        public EntityDeletionContext(IServiceProvider serviceProvider)
        {
            ValidationHelper.IsNotNull(serviceProvider, nameof(serviceProvider));

            this.serviceProvider = serviceProvider;
        }

        public object TryGetService(Type serviceType)
        {
            return this.serviceProvider.TryGetService(serviceType);
        }
    }
}
