namespace FendaVia.Em2s.Configuration
{
    using System;

    /// <summary>
    /// Adapter for <see cref="IConfigurationRepositoryEntitySavingContext"/> to
    /// <see cref="IAutoConfigurationEntitySavingContext"/>.
    /// </summary>
    internal sealed class ConfigurationRepositoryEntitySavingContextAdapter : IConfigurationRepositoryEntitySavingContext
    {
        private readonly IAutoConfigurationEntitySavingContext autoConfigurationEntitySavingContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationRepositoryEntitySavingContextAdapter"/> class.
        /// </summary>
        /// <param name="autoConfigurationEntitySavingContext">
        /// The internal auto configuration entity saving context to adapt.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="autoConfigurationEntitySavingContext"/> is <see langword="null"/>.
        /// </exception>
        public ConfigurationRepositoryEntitySavingContextAdapter(IAutoConfigurationEntitySavingContext autoConfigurationEntitySavingContext)
        {
            ValidationHelper.IsNotNull(autoConfigurationEntitySavingContext, "autoConfigurationEntitySavingContext");

            this.autoConfigurationEntitySavingContext = autoConfigurationEntitySavingContext;
        }

        /// <inheritdoc/>
        public IEntitySavingContext CreateContext(EntityBase entity, IConfigurationRepository repository)
        {
            // The entity is checked before delegating, so a null entity fails here the same way as
            // with the default saving context. The repository is forwarded unchanged.
            ValidationHelper.IsNotNull(entity, "entity");

            return this.autoConfigurationEntitySavingContext.CreateContext(entity, repository);
        }
    }
}
