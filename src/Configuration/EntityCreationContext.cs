/*
 * Context passed while entities are created. It carries an optional parent id that can be set
 * after construction and forwards every service lookup to the wrapped provider.
 */
namespace FendaVia.Em2s.Configuration
{
    internal sealed class EntityCreationContext : IEntityCreationContext
    {
        private readonly IServiceProvider serviceProvider;

        public EntityCreationContext(IServiceProvider serviceProvider)
        {
            ValidationHelper.IsNotNull(serviceProvider, nameof(serviceProvider));

            this.serviceProvider = serviceProvider;
        }

        public Guid? ParentId { get; set; }

        public object TryGetService(Type serviceType)
        {
            return this.serviceProvider.TryGetService(serviceType);
        }
    }
}
