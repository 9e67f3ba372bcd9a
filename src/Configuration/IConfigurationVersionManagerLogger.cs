/*
 * Records an operation, such as add or close, applied to a configuration version.
 */
namespace FendaVia.Em2s.Configuration
{
    public interface IConfigurationVersionManagerLogger
    {
        void LogOperation(ConfigurationVersionOperationType type, ConfigurationVersion version);
    }
}
