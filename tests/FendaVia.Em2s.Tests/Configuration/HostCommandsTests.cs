/*
 * Runs the configure and export commands against the test database. Configuring the shipped
 * example must return 0, report that the version was validated and closed, and export the entity
 * names back to XML. A file whose entity fails validation must return 1 and leave no version. Both
 * tests first delete any version left open, and share the configuration-versions collection so
 * xUnit never runs them alongside the other tests that use the current version.
 */
using System.Xml.Linq;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Host;
using Xunit;

namespace FendaVia.Em2s.Tests.Configuration
{
    [Collection(ConfigurationVersionsCollection.Name)]
    public class HostCommandsTests
    {
        [Fact]
        public void ConfigureImportsValidatesAndClosesTheExampleAndExportWritesItBack()
        {
            using var application = ConfigurationTestApplication.Start();
            if (application.VersionManager.GetCurrent() != null)
            {
                application.VersionManager.DeleteCurrent();
            }

            var output = new StringWriter();
            // A fresh GUID in the file name keeps the export file from clashing with other runs.
            string exported = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            Assert.Equal(0, ConfigureCommand.Run(TestDatabase.Configuration, Path.Combine(AppContext.BaseDirectory, "example", "configuration.xml"), output));
            Assert.Equal(0, ExportCommand.Run(TestDatabase.Configuration, exported, output));

            Assert.Contains("validated and closed", output.ToString());
            // Each child of the root is an entity whose property elements carry a name attribute;
            // Single throws if an entity has no Name property or has more than one.
            var names = XDocument.Load(exported).Root.Elements().Select(entity => entity.Elements()
                .Single(property => (string)property.Attribute("name") == "Name").Value);
            // Subset checks that the four example names are all among the exported ones; other
            // entities may also be present.
            Assert.Subset(names.ToHashSet(), new HashSet<string> { "Inflow A", "Inflow B", "Total inflow", "Daily mean inflow" });
            File.Delete(exported);

            // Cleanup: a new application reopens the version the command closed and deletes it.
            using var reader = ConfigurationTestApplication.Start();
            reader.VersionManager.OpenLast();
            reader.VersionManager.DeleteCurrent();
        }

        [Fact]
        public void AConfigurationThatDoesNotValidateLeavesNoVersion()
        {
            using var application = ConfigurationTestApplication.Start();
            if (application.VersionManager.GetCurrent() != null)
            {
                application.VersionManager.DeleteCurrent();
            }

            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            // The single entity element gives only a type and an id, with no property values.
            File.WriteAllText(path, "<ConfigurationVersion name='x' applicationVersion='" + application.Version + "' xmlns='http://schemas.fendavia.com/em2s/1.0.0'>" +
                "<Entity type='FendaVia.Em2s.Tests.Configuration.ConfigurationTestThing, FendaVia.Em2s.Tests' id='" + Guid.NewGuid() + "' /></ConfigurationVersion>");
            var output = new StringWriter();

            Assert.Equal(1, ConfigureCommand.Run(TestDatabase.Configuration, path, output));
            Assert.Contains("deleted: nothing was configured", output.ToString());
            // A new application confirms that nothing current was left in the database.
            using (var after = ConfigurationTestApplication.Start())
            {
                Assert.Null(after.VersionManager.GetCurrent());
            }

            File.Delete(path);
        }
    }
}
