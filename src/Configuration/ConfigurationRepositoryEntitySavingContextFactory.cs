namespace FendaVia.Em2s.Configuration
{
    using System;

    /// <summary>
    /// Implements <see cref="IConfigurationRepositoryEntitySavingContextFactory"/> interface.
    /// </summary>
    internal sealed class ConfigurationRepositoryEntitySavingContextFactory : IConfigurationRepositoryEntitySavingContextFactory
    {
        private readonly IConfigurationApplication application;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationRepositoryEntitySavingContextFactory"/> class.
        /// </summary>
        /// <param name="application">The configuration application.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="application"/> is <see langword="null"/>.
        /// </exception>
        public ConfigurationRepositoryEntitySavingContextFactory(IConfigurationApplication application)
        {
            ValidationHelper.IsNotNull(application, "application");

            this.application = application;
        }

        /// <inheritdoc/>
        public IConfigurationRepositoryEntitySavingContext Create(IConfigurationRepository repository)
        {
            // The repository is validated but not stored. The contexts created later receive the
            // repository through CreateContext instead.
            ValidationHelper.IsNotNull(repository, "repository");

            return new ConfigurationRepositoryEntitySavingContext(this.application);
        }
    }
}
