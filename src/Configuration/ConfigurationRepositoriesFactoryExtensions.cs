namespace FendaVia.Em2s.Configuration
{
    using System;

    /// <summary>
    /// Extensions methods for the class <see cref="IConfigurationRepositoriesFactory"/>.
    /// </summary>
    public static class ConfigurationRepositoriesFactoryExtensions
    {
        /// <summary>
        /// Creates a <see cref="IConfigurationRepository"/> that can be used to operate on the current configuration version.
        /// </summary>
        /// <param name="factory">The configuration repository factory.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="factory"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="ConfigurationVersionNotFoundException">
        /// The version manager of the application cannot find a current version.
        /// </exception>
        /// <returns><see cref="IConfigurationRepository"/> instance.</returns>
        public static IConfigurationRepository CreateConfigurationRepositoryFromCurrentVersion(this IConfigurationRepositoriesFactory factory)
        {
            ValidationHelper.IsNotNull(factory, "factory");

            // The version is looked up at call time, so two calls can target different versions if
            // the current version changes between them.
            ConfigurationVersion version = factory.Application.VersionManager.GetCurrent();
            // A missing current version gets its own exception type instead of a null version
            // being passed on to the factory.
            if (version == null)
            {
                throw new ConfigurationVersionNotFoundException(ConfigurationResources.NoCurrentVersion);
            }

            return factory.CreateConfigurationRepository(version);
        }
    }
}
