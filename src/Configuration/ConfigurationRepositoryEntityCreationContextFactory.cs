namespace FendaVia.Em2s.Configuration
{
    using System;

    /// <summary>
    /// Implements <see cref="IConfigurationRepositoryEntityCreationContextFactory"/> interface.
    /// </summary>
    internal sealed class ConfigurationRepositoryEntityCreationContextFactory : IConfigurationRepositoryEntityCreationContextFactory
    {
        private readonly IConfigurationApplication application;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationRepositoryEntityCreationContextFactory"/> class.
        /// </summary>
        /// <param name="application">The configuration application.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="application"/> is <see langword="null"/>.
        /// </exception>
        public ConfigurationRepositoryEntityCreationContextFactory(IConfigurationApplication application)
        {
            ValidationHelper.IsNotNull(application, "application");

            this.application = application;
        }

        /// <inheritdoc/>
        public IConfigurationRepositoryEntityCreationContext Create(IConfigurationRepository repository)
        {
            // The repository is checked but not passed on. The creation context depends only on
            // the application, so one factory serves every repository.
            ValidationHelper.IsNotNull(repository, "repository");

            return new ConfigurationRepositoryEntityCreationContext(this.application);
        }
    }
}
