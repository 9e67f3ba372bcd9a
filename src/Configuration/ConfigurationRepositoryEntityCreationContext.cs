namespace FendaVia.Em2s.Configuration
{
    using System;

    /// <summary>
    /// Implements <see cref="IConfigurationRepositoryEntityCreationContext"/> interface.
    /// </summary>
    internal sealed class ConfigurationRepositoryEntityCreationContext : IConfigurationRepositoryEntityCreationContext
    {
        private readonly IConfigurationApplication application;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationRepositoryEntityCreationContext"/> class.
        /// </summary>
        /// <param name="application">The configuration application.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="application"/> is <see langword="null"/>.
        /// </exception>
        public ConfigurationRepositoryEntityCreationContext(IConfigurationApplication application)
        {
            ValidationHelper.IsNotNull(application, "application");

            this.application = application;
        }

        /// <inheritdoc/>
        public IEntityCreationContext CreateContext(EntityBase entity)
        {
            // Only the entity is checked. Every context is built from the application alone, so
            // all entities receive equivalent creation contexts.
            ValidationHelper.IsNotNull(entity, "entity");

            return new EntityCreationContext(this.application);
        }
    }
}
