/*
 * Checks that GetChanges compares a list of entities with the stored version and sorts the
 * differences into inserts, updates and deletes, and that ApplyChanges writes them so a fresh
 * repository reads the result.
 */
using FendaVia.Em2s.Configuration;
using Xunit;

namespace FendaVia.Em2s.Tests.Configuration
{
    [Collection(ConfigurationVersionsCollection.Name)]
    public class ChangeSetTests
    {
        [Fact]
        public void TheChangesBetweenStoredAndGivenEntitiesAreListedAndApplied()
        {
            using var application = ConfigurationTestApplication.Start();
            var version = ConfigurationTestApplication.CreateVersion(application);
            var changed = new ConfigurationTestThing { Id = Guid.NewGuid(), Name = "changed", Text = "before" };
            var removed = new ConfigurationTestThing { Id = Guid.NewGuid(), Name = "removed" };
            using (var repository = application.RepositoriesFactory.CreateConfigurationRepository(version))
            {
                repository.Add(new[] { changed, removed });
                repository.SaveChanges();
            }

            var added = new ConfigurationTestThing { Id = Guid.NewGuid(), Name = "added" };
            using (var repository = application.RepositoriesFactory.CreateConfigurationRepository(version))
            {
                // The given list holds changed with new text plus the new entity; removed is left
                // out, so it counts as a delete.
                var changes = repository.GetChanges(new[] { new ConfigurationTestThing { Id = changed.Id, Name = "changed", Text = "after" }, added });

                Assert.Equal([added], changes.Inserts);
                var update = Assert.Single(changes.Updates);
                // The update carries a single member change at path Text, from "before" to
                // "after".
                Assert.Equal((changed.Id, "Text", "before", "after"), (update.Entity.Id, update.Changes.Single().MemberPath.ToString(), update.Changes.Single().OldValue, update.Changes.Single().NewValue));
                // This uses Contains because other stored entities missing from the given list may
                // also be listed as deletes.
                Assert.Contains(changes.Deletes, entity => entity.Id == removed.Id);

                repository.ApplyChanges(changes);
            }

            // A new repository, so these reads come from the stored version.
            using (var repository = application.RepositoriesFactory.CreateConfigurationRepository(version))
            {
                Assert.Equal("after", repository.Get<ConfigurationTestThing>(changed.Id).Text);
                Assert.NotNull(repository.Get<ConfigurationTestThing>(added.Id));
                Assert.Null(repository.Get<ConfigurationTestThing>(removed.Id));
            }

            application.VersionManager.DeleteCurrent();
        }
    }
}
