/*
 * Takes a version through its lifecycle with the version manager: create, describe, close with
 * validation, read back from a second application, reopen as the last closed one, and delete. It
 * then shows that deleting an open version discards its changes, so the next version starts again
 * from the last closed state.
 */
using FendaVia.Em2s.Configuration;
using Xunit;

namespace FendaVia.Em2s.Tests.Configuration
{
    [Collection(ConfigurationVersionsCollection.Name)]
    public class VersionLifecycleTests
    {
        [Fact]
        public void AVersionIsCreatedUpdatedClosedAfterValidationReopenedAndDeleted()
        {
            using var application = ConfigurationTestApplication.Start();
            var manager = application.VersionManager;
            var version = ConfigurationTestApplication.CreateVersion(application);

            version.Description = "described";
            manager.Update(version);
            // Default closing options validate the version; the read below shows
            // LastValidationTime set.
            var results = manager.CloseCurrent(new ConfigurationVersionClosingOptions());
            Assert.False(results.HasErrors);
            Assert.Null(manager.GetCurrent());

            // Another application reads the version back from the database.
            using (var other = ConfigurationTestApplication.Start())
            {
                var read = other.VersionManager.Get(new ConfigurationVersionCriteria { VersionId = version.Id }).Single();
                // The end date set on closing comes back with a UTC kind.
                Assert.Equal((version.Name, "described", DateTimeKind.Utc), (read.Name, read.Description, read.EndDate.Value.Kind));
                Assert.NotNull(read.LastValidationTime);
            }

            // OpenLast reopens the most recently closed version and makes it current again.
            Assert.Equal(version.Id, manager.OpenLast().Id);
            Assert.Equal(version.Id, manager.GetCurrent().Id);
            manager.DeleteCurrent();
            Assert.Empty(manager.Get(new ConfigurationVersionCriteria { VersionId = version.Id }));
        }

        [Fact]
        public void ADeletedVersionTakesItsChangesWithIt()
        {
            using var application = ConfigurationTestApplication.Start();
            var manager = application.VersionManager;
            var kept = new ConfigurationTestThing { Id = Guid.NewGuid(), Name = "kept", Text = "first" };
            var added = new ConfigurationTestThing { Id = Guid.NewGuid(), Name = "added" };
            var first = ConfigurationTestApplication.CreateVersion(application);
            using (var repository = application.RepositoriesFactory.CreateConfigurationRepository(first))
            {
                repository.Add(kept);
                repository.SaveChanges();
            }

            // Validation is skipped so the test entity need not pass it; this closed version holds
            // the first text.
            manager.CloseCurrent(new ConfigurationVersionClosingOptions { SkipValidation = true });
            var deleted = ConfigurationTestApplication.CreateVersion(application);
            using (var repository = application.RepositoriesFactory.CreateConfigurationRepository(deleted))
            {
                repository.Get<ConfigurationTestThing>(kept.Id).Text = "second";
                repository.Update(repository.Get<ConfigurationTestThing>(kept.Id));
                repository.Add(added);
                repository.SaveChanges();
            }

            // Deleting the open version drops the update and the added entity with it.
            manager.DeleteCurrent();
            // A new version starts from the last closed one, so it sees the first text and no
            // added entity.
            var next = ConfigurationTestApplication.CreateVersion(application);
            using (var repository = application.RepositoriesFactory.CreateConfigurationRepository(next))
            {
                Assert.Equal("first", repository.Get<ConfigurationTestThing>(kept.Id).Text);
                Assert.Null(repository.Get<ConfigurationTestThing>(added.Id));
            }

            // Cleanup: delete the new version, then reopen the first one and delete it too.
            manager.DeleteCurrent();
            manager.OpenLast();
            manager.DeleteCurrent();
        }
    }
}
