/*
 * Checks that the SQL bulk-edition hierarchy provider finds the ids of an entity's descendants of
 * the requested types, in a version saved through the configuration repository.
 */
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Data.Sql;
using Xunit;

namespace FendaVia.Em2s.Tests.Configuration
{
    [Collection(ConfigurationVersionsCollection.Name)]
    public class BulkEditionHierarchyTests
    {
        [Fact]
        public async Task TheDescendantsOfAnEntityAreFoundByType()
        {
            using var application = ConfigurationTestApplication.Start();
            var version = ConfigurationTestApplication.CreateVersion(application);
            var root = new ConfigurationTestThing { Id = Guid.NewGuid(), Name = "root" };
            var child = new ConfigurationTestThing { Id = Guid.NewGuid(), Name = "child", Parent = root };
            var grandchild = new ConfigurationTestThing { Id = Guid.NewGuid(), Name = "grandchild", Parent = child };
            // Two entities that must be left out: a child of child of another type, and an
            // unrelated thing.
            var otherType = new ConfigurationTestSingleton { Id = Guid.NewGuid(), Name = "other type", Parent = child };
            var elsewhere = new ConfigurationTestThing { Id = Guid.NewGuid(), Name = "elsewhere" };
            using (var repository = application.RepositoriesFactory.CreateConfigurationRepository(version))
            {
                repository.Add(new EntityBase[] { root, child, grandchild, otherType, elsewhere });
                repository.SaveChanges();
            }

            var bulkEdition = new SqlBulkEditionHierarchyEntityProviderRepository(TestDatabase.Configuration, application.GetService<IConfigurationUserIdentityProvider>());
            var found = await bulkEdition.GetAllDescendentEntitiesIdsAsync([typeof(ConfigurationTestThing)], root.Id, CancellationToken.None);

            // Of root's ConfigurationTestThing descendants, child sits one level down and
            // grandchild two, and root itself is not included. Both sides are ordered so the order
            // of the result does not matter.
            Assert.Equal(new[] { child.Id, grandchild.Id }.Order(), found.DescendentEntitiesIds.Order());

            application.VersionManager.DeleteCurrent();
        }
    }
}
