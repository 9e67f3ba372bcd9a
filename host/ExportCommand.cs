using FendaVia.Em2s.Configuration;
using Microsoft.Extensions.Configuration;
using System.Xml;

namespace FendaVia.Em2s.Host
{
    /// <summary>
    /// <c>export FILE.xml</c>: starts the configuration application and exports the last version
    /// (the one with the highest identifier, open or closed) to the file.
    /// </summary>
    internal static class ExportCommand
    {
        /// <summary>
        /// Runs the command.
        /// </summary>
        /// <param name="settings">The host's settings, with the connection strings.</param>
        /// <param name="path">The file to write.</param>
        /// <param name="output">Where to tell what was done.</param>
        /// <returns>0 when the version is exported, 1 when there is none.</returns>
        public static int Run(IConfiguration settings, string path, TextWriter output)
        {
            var configuration = ConfigurationApplicationConfiguration.CreateDefaultConfiguration();
            configuration.RegisterService(typeof(IConfiguration), settings);

            using var application = new ConfigurationApplication(configuration);
            var manager = application.VersionManager;

            var version = manager.Get(new ConfigurationVersionCriteria()).OrderBy(v => v.Id).LastOrDefault();
            if (version == null)
            {
                output.WriteLine("There is no configuration version to export.");
                return 1;
            }

            ConfigurationVersionExportationResults results;
            using (var writer = File.CreateText(path))
            using (var exporter = new XmlConfigurationVersionExporter(writer, new XmlWriterSettings { Indent = true }))
            {
                results = manager.Export(version, exporter, new ConfigurationVersionExportationOptions());
            }

            string entities = string.Join(", ", results.Entities.Select(entity => $"{entity.Count} {entity.Type.Name}"));
            output.WriteLine($"Version {version.Id} \"{version.Name}\" exported to {path}: {(entities.Length > 0 ? entities : "no entities")}.");
            return 0;
        }
    }
}
