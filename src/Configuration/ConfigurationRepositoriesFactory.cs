/*
 * Builds ConfigurationRepository objects for a configuration version, bound to the application and
 * service provider given at construction. The public method and the explicit interface method
 * differ only in the boolean passed to the repository constructor: false for ordinary use, true
 * for auto-configuration.
 */
using System;

namespace FendaVia.Em2s.Configuration
{
    public sealed class ConfigurationRepositoriesFactory : IConfigurationRepositoriesFactory
    {
        private readonly System.IServiceProvider serviceProvider;

        public ConfigurationRepositoriesFactory(IConfigurationApplication application, System.IServiceProvider serviceProvider)
        {
            // Only application is checked; serviceProvider is stored as given and passed on to
            // every repository.
            ValidationHelper.IsNotNull(application, nameof(application));
            
            this.serviceProvider = serviceProvider;
            
            Application = application;
        }

        public IConfigurationApplication Application
        {
            get;
        }

        public IConfigurationRepository CreateConfigurationRepository(ConfigurationVersion version)
        {
            ValidationHelper.IsNotNull(version, nameof(version));

            return new ConfigurationRepository(Application, version, false, null, serviceProvider);
        }

        /// <summary>
        /// Explicit implementation, reachable only through an IConfigurationRepositoriesFactory
        /// reference.
        /// </summary>
        IConfigurationRepository IConfigurationRepositoriesFactory.CreateConfigurationRepositoryForAutoConfiguration(ConfigurationVersion version)
        {
            ValidationHelper.IsNotNull(version, nameof(version));

            return new ConfigurationRepository(Application, version, true, null, serviceProvider);
        }
    }
}
