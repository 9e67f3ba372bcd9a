/*
 * Context used after an entity is saved; it only forwards service lookups to the provider given at
 * construction.
 */
namespace FendaVia.Em2s.Configuration
{
    public class EntitySavedContext : IServiceProvider
    {
        private readonly IServiceProvider serviceProvider;

        public EntitySavedContext(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        public object TryGetService(Type serviceType)
        {
            return this.serviceProvider.TryGetService(serviceType);
        }
    }
}
