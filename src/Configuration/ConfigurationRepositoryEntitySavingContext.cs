namespace FendaVia.Em2s.Configuration
{
    using System;

    /// <summary>
    /// Implements <see cref="IConfigurationRepositoryEntitySavingContext"/> interface.
    /// </summary>
    internal sealed class ConfigurationRepositoryEntitySavingContext : IConfigurationRepositoryEntitySavingContext
    {
        private readonly IConfigurationApplication application;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationRepositoryEntitySavingContext"/> class.
        /// </summary>
        /// <param name="application">The configuration application.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="application"/> is <see langword="null"/>.
        /// </exception>
        public ConfigurationRepositoryEntitySavingContext(IConfigurationApplication application)
        {
            ValidationHelper.IsNotNull(application, "application");

            this.application = application;
        }

        /// <inheritdoc/>
        public IEntitySavingContext CreateContext(EntityBase entity, IConfigurationRepository repository)
        {
            // Only the entity is checked for null. The repository is passed through to the saving
            // context without a check.
            ValidationHelper.IsNotNull(entity, "entity");

            return new EntitySavingContext(this.application, repository);
        }
    }
}
