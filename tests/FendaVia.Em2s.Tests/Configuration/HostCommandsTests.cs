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
            string exported = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            Assert.Equal(0, ConfigureCommand.Run(TestDatabase.Configuration, Path.Combine(AppContext.BaseDirectory, "example", "configuration.xml"), output));
            Assert.Equal(0, ExportCommand.Run(TestDatabase.Configuration, exported, output));

            Assert.Contains("validated and closed", output.ToString());
            var names = XDocument.Load(exported).Root.Elements().Select(entity => entity.Elements()
                .Single(property => (string)property.Attribute("name") == "Name").Value);
            Assert.Subset(names.ToHashSet(), new HashSet<string> { "Inflow A", "Inflow B", "Total inflow", "Daily mean inflow" });
            File.Delete(exported);

            using var reader = ConfigurationTestApplication.Start();
            reader.VersionManager.OpenLast();
            reader.VersionManager.DeleteCurrent();
        }
    }
}
