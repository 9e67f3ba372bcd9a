/*
 * Hands out entity saving contexts that all share one configuration application; each call checks
 * the entity and builds a new EntitySavingContext over the given repository.
 */
namespace FendaVia.Em2s.Configuration
{
    internal sealed class AutoConfigurationEntitySavingContext : IAutoConfigurationEntitySavingContext
    {
        private readonly IConfigurationApplication application;

        public AutoConfigurationEntitySavingContext(IConfigurationApplication application)
        {
            ValidationHelper.IsNotNull(application, nameof(application));

            this.application = application;
        }

        public IEntitySavingContext CreateContext(EntityBase entity, IConfigurationRepository repository)
        {
            // Only the entity is checked for null; the built context gets the application and the
            // repository.
            ValidationHelper.IsNotNull(entity, nameof(entity));

            return new EntitySavingContext(this.application, repository);
        }
    }
}
