using FendaVia.Em2s.Configuration;
using Microsoft.Extensions.Configuration;

namespace FendaVia.Em2s.Tests.Configuration
{
    /// <summary>
    /// Starts configuration applications on the test database and gives each test an open version of its own.
    /// </summary>
    internal static class ConfigurationTestApplication
    {
        /// <summary>
        /// Starts an application from the default configuration, with the test database's connection strings
        /// and the test entities in its model.
        /// </summary>
        public static ConfigurationApplication Start(Action<ConfigurationApplicationConfiguration> configure = null)
        {
            var configuration = ConfigurationApplicationConfiguration.CreateDefaultConfiguration();
            configuration.RegisterService(typeof(IConfiguration), TestDatabase.Configuration);
            configuration.RegisterObject<ConfigurationTestThing>();
            configure?.Invoke(configuration);
            return new ConfigurationApplication(configuration);
        }

        /// <summary>
        /// Creates a new open version; an open version that an earlier test left is deleted first.
        /// </summary>
        public static ConfigurationVersion CreateVersion(IConfigurationApplication application)
        {
            if (application.VersionManager.GetCurrent() != null)
            {
                application.VersionManager.DeleteCurrent();
            }

            var version = new ConfigurationVersion("test " + Guid.NewGuid().ToString("N")[..8]);
            application.VersionManager.Create(version);
            return version;
        }
    }
}
