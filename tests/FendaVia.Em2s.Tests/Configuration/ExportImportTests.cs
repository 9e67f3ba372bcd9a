/*
 * Exports a version to XML, then opens a second version that changes and deletes some of the same
 * entities and imports the XML into it. It checks that values, references and input order come
 * back. It then checks that an application version mismatch in the XML stops an import, and that
 * deleting the second version leaves the exported one whole. The test ends by deleting both
 * versions.
 */
using System.Xml;
using System.Xml.Linq;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using Xunit;

namespace FendaVia.Em2s.Tests.Configuration
{
    [Collection(ConfigurationVersionsCollection.Name)]
    public class ExportImportTests
    {
        [Fact]
        public void AVersionExportedToXmlAndImportedIntoANewVersionBringsTheSameEntitiesBack()
        {
            using var application = ConfigurationTestApplication.Start();
            var manager = application.VersionManager;
            var exported = ConfigurationTestApplication.CreateVersion(application);
            var parent = new ConfigurationTestThing { Id = Guid.NewGuid(), Name = "parent", Text = "kept", Tags = { "a", "b" } };
            var child = new ConfigurationTestThing { Id = Guid.NewGuid(), Name = "child", Parent = parent };
            child.Other.Id = parent.Id;
            var a = new ScalarTimeSeries { Id = Guid.NewGuid(), Name = "a" };
            var b = new ScalarTimeSeries { Id = Guid.NewGuid(), Name = "b" };
            // sum aggregates a then b, and that order is checked after the import.
            var sum = new ScalarTimeSeries { Id = Guid.NewGuid(), Name = "sum", ComputeMethod = new ScalarAggregation { Input = { a, b } } };
            using (var repository = application.RepositoriesFactory.CreateConfigurationRepository(exported))
            {
                repository.Add(new EntityBase[] { parent, child, a, b, sum });
                repository.SaveChanges();
            }

            // Closes the exported version, skipping validation, before exporting it.
            manager.CloseCurrent(new ConfigurationVersionClosingOptions { SkipValidation = true });
            var xml = new StringWriter();
            // Disposing the exporter ends its output, so the writer holds the full XML before it
            // is parsed below.
            using (var exporter = new XmlConfigurationVersionExporter(xml, new XmlWriterSettings()))
            {
                manager.Export(exported, exporter, new ConfigurationVersionExportationOptions());
            }

            // The new version loses the child and the series, and changes the parent; the import puts all back.
            var imported = ConfigurationTestApplication.CreateVersion(application);
            using (var repository = application.RepositoriesFactory.CreateConfigurationRepository(imported))
            {
                // Get returns the tracked instance, so the changed text is on the entity passed to
                // Update.
                repository.Get<ConfigurationTestThing>(parent.Id).Text = "changed";
                repository.Update(repository.Get<ConfigurationTestThing>(parent.Id));
                foreach (var id in new[] { child.Id, a.Id, b.Id, sum.Id })
                {
                    repository.Delete(id);
                }

                repository.SaveChanges();
            }

            // Only this test's entities are imported: the version also holds what other tests left.
            var document = XDocument.Parse(xml.ToString());
            // Each element under the root is read as an entity with an id attribute, and those
            // outside the five ids are removed.
            document.Root.Elements().Where(entity => !new[] { parent.Id, child.Id, a.Id, b.Id, sum.Id }.Contains(Guid.Parse((string)entity.Attribute("id")))).Remove();
            using (var importer = new XmlConfigurationVersionImporter(new StringReader(document.ToString()), new XmlReaderSettings()))
            {
                // ApplyChanges writes the differences into the open version, the second one, and
                // no errors are expected.
                var changes = manager.Import(importer, new ConfigurationVersionImportationOptions { ApplyChanges = true });
                Assert.Empty(changes.Errors);
            }

            // The same XML with its application version set to 0.1 now fails even though changes
            // are not applied. The message names the exported version first and the open one
            // second.
            document.Root.SetAttributeValue("applicationVersion", "0.1");
            using (var importer = new XmlConfigurationVersionImporter(new StringReader(document.ToString()), new XmlReaderSettings()))
            {
                var error = Assert.Throws<InvalidOperationException>(() => manager.Import(importer, new ConfigurationVersionImportationOptions()));
                Assert.Contains($"\"{exported.Name}\" has application version 0.1 but the second version \"{imported.Name}\" has {application.Version}.", error.Message);
            }

            using (var repository = application.RepositoriesFactory.CreateConfigurationRepository(imported))
            {
                var readParent = repository.Get<ConfigurationTestThing>(parent.Id);
                var readChild = repository.Get<ConfigurationTestThing>(child.Id);
                // The parent's text and tags are back as exported, and the child's parent and
                // reference both point at the parent again.
                Assert.Equal(("kept", "a,b"), (readParent.Text, string.Join(",", readParent.Tags)));
                Assert.Equal((parent.Id, parent.Id), (readChild.Parent.Id, readChild.Other.Id));
                // The inputs, added again too, come back once each, in their places.
                var inputs = repository.Get<ScalarTimeSeries>(sum.Id).GetEntityReferences(ConfigurationPersistableObjectVisitorContext.Instance);
                Assert.Equal(new Guid?[] { a.Id, b.Id }, inputs.Select(input => input.Reference.Id));
            }

            // Deleting the version that added them again leaves the first version's entities whole.
            manager.DeleteCurrent();
            using (var repository = application.RepositoriesFactory.CreateConfigurationRepository(exported))
            {
                var readSum = repository.Get<ScalarTimeSeries>(sum.Id);
                // The exported version still has sum, with its name and both input references.
                Assert.Equal(("sum", 2), (readSum.Name, readSum.GetEntityReferences(ConfigurationPersistableObjectVisitorContext.Instance).Length));
            }

            // Reopens a version and deletes it as well, so no open version is left for the next
            // test.
            manager.OpenLast();
            manager.DeleteCurrent();
        }
    }
}
