/*
 * Manages configuration versions over their lifecycle. It can create a version, open the last one,
 * and close, validate or delete the current one. It can also query and update versions. Export and
 * import are delegated to pluggable exporter and importer objects. Closing and validating return
 * validation results, and importing returns a change set. It also runs auto-configuration and
 * reports user modification stats.
 */
using FendaVia.Em2s.Configuration.MultiUser;

namespace FendaVia.Em2s.Configuration
{
    public interface IConfigurationVersionManager
    {
        void Create(ConfigurationVersion version);

        ConfigurationVersionValidationResults CloseCurrent(ConfigurationVersionClosingOptions options);

        ConfigurationVersion OpenLast();

        ConfigurationVersion GetCurrent();

        ConfigurationVersion[] Get(ConfigurationVersionCriteria criteria);

        void Update(ConfigurationVersion version);

        void DeleteCurrent();

        ConfigurationVersionValidationResults ValidateCurrent(ConfigurationVersionValidationOptions options);

        ConfigurationVersionExportationResults Export(ConfigurationVersion version, IConfigurationVersionExporter exporter, ConfigurationVersionExportationOptions options);

        ConfigurationVersionImportationChangeSet Import(IConfigurationVersionImporter importer, ConfigurationVersionImportationOptions options);

        void AutoConfigure(AutoConfigurationOptions settings);

        UserModificationStats GetUserModificationStats();
    }
}
