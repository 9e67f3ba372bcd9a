using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using Microsoft.Extensions.Configuration;
using System.Xml;

namespace FendaVia.Em2s.Host
{
    /// <summary>
    /// <c>configure FILE.xml</c>: starts the configuration application, creates a new version,
    /// imports the XML into it and applies the changes, then validates and closes the version. When
    /// the import or the validation fails, the new version is deleted again, so that the next
    /// <c>configure</c> can create one.
    /// </summary>
    internal static class ConfigureCommand
    {
        /// <summary>
        /// Runs the command.
        /// </summary>
        /// <param name="settings">The host's settings, with the connection strings.</param>
        /// <param name="path">The configuration XML, as <c>export</c> writes it.</param>
        /// <param name="output">Where to tell what was done.</param>
        /// <returns>0 when the version is closed, 1 otherwise.</returns>
        public static int Run(IConfiguration settings, string path, TextWriter output)
        {
            using var reader = File.OpenText(path);

            var configuration = ConfigurationApplicationConfiguration.CreateDefaultConfiguration();
            configuration.RegisterService(typeof(IConfiguration), settings);
            // The model of the configured entities, which the validation messages name.
            configuration.RegisterObject<ScalarTimeSeries>();

            using var application = new ConfigurationApplication(configuration);
            var manager = application.VersionManager;

            var version = new ConfigurationVersion(Path.GetFileNameWithoutExtension(path));
            manager.Create(version);
            output.WriteLine($"Version {version.Id} \"{version.Name}\" created.");

            bool closed;
            try
            {
                closed = ImportValidateAndClose(manager, reader, path, output);
            }
            catch
            {
                Delete(manager, version, output);
                throw;
            }

            if (!closed)
            {
                Delete(manager, version, output);
                return 1;
            }

            output.WriteLine($"Version {version.Id} validated and closed.");
            return 0;
        }

        private static bool ImportValidateAndClose(IConfigurationVersionManager manager, TextReader reader, string path, TextWriter output)
        {
            ConfigurationVersionImportationChangeSet changes;
            using (var importer = new XmlConfigurationVersionImporter(reader, new XmlReaderSettings()))
            {
                changes = manager.Import(importer, new ConfigurationVersionImportationOptions { ApplyChanges = true });
            }

            foreach (var error in changes.Errors)
            {
                output.WriteLine($"Import error{(error.LineNumber.HasValue ? " at line " + error.LineNumber : string.Empty)}: {error.Message}");
            }

            if (changes.Errors.Count > 0)
            {
                return false;
            }

            output.WriteLine($"Imported {path}: {changes.Inserts.Count} entities added, {changes.Updates.Count} updated, {changes.Deletes.Count} deleted.");

            var results = manager.CloseCurrent(new ConfigurationVersionClosingOptions());
            foreach (var error in results.Errors)
            {
                output.WriteLine($"{error.Type}: {error.Message}");
            }

            foreach (var entity in results.ObjectsResults)
            {
                foreach (var error in entity.Errors)
                {
                    output.WriteLine($"{error.Type} in \"{entity.ObjectName}\": {error.Message}");
                }
            }

            return !results.HasErrors;
        }

        private static void Delete(IConfigurationVersionManager manager, ConfigurationVersion version, TextWriter output)
        {
            manager.DeleteCurrent();
            output.WriteLine($"Version {version.Id} deleted: nothing was configured.");
        }
    }
}
