/*
 * Creates auto-configuration saving contexts bound to the application given at construction.
 * Create checks its repository and entity set for null, and the context it returns holds the
 * application alone.
 */
namespace FendaVia.Em2s.Configuration
{
    internal sealed class AutoConfigurationEntitySavingContextFactory : IAutoConfigurationEntitySavingContextFactory
    {
        private readonly IConfigurationApplication application;

        public AutoConfigurationEntitySavingContextFactory(IConfigurationApplication application)
        {
            ValidationHelper.IsNotNull(application, nameof(application));

            this.application = application;
        }

        public IAutoConfigurationEntitySavingContext Create(IConfigurationRepository repository, ReadOnlyEntitySet entities)
        {
            ValidationHelper.IsNotNull(repository, nameof(repository));
            ValidationHelper.IsNotNull(entities, nameof(entities));

            // A new context is built on each call, so nothing is shared between calls.
            return new AutoConfigurationEntitySavingContext(this.application);
        }
    }
}
