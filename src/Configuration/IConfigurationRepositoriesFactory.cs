/*
 * Creates the configuration repository for a version, with a separate creation method for
 * auto-configuration, and exposes the application the factory belongs to.
 */
namespace FendaVia.Em2s.Configuration
{
    public interface IConfigurationRepositoriesFactory
    {
        IConfigurationApplication Application { get; }

        IConfigurationRepository CreateConfigurationRepository(ConfigurationVersion version);

        IConfigurationRepository CreateConfigurationRepositoryForAutoConfiguration(ConfigurationVersion version);
    }
}
