/*
 * Context for an entity being saved. It gives access to the configuration repository and forwards
 * service lookups to the supplied provider.
 */
namespace FendaVia.Em2s.Configuration
{
    internal sealed class EntitySavingContext : IEntitySavingContext
    {
        private readonly IServiceProvider serviceProvider;

        public EntitySavingContext(IServiceProvider serviceProvider, IConfigurationRepository repository)
        {
            ValidationHelper.IsNotNull(serviceProvider, nameof(serviceProvider));

            this.serviceProvider = serviceProvider;

            // The repository is stored as given; only the provider goes through ValidationHelper.
            this.Repository = repository;
        }

        public IConfigurationRepository Repository { get; }

        public object TryGetService(Type serviceType)
        {
            return this.serviceProvider.TryGetService(serviceType);
        }
    }
}
