/*
 * Checks per-user drafts of one configuration version, where the current user comes from an
 * HttpContext whose identity carries a Name claim. Each user's saved changes are visible only to
 * that user. Closing as one user merges that user's draft into the shared version, and another
 * user's overlapping change then shows as a conflict until that user deletes the draft. Reads made
 * with no HttpContext see the shared version.
 */
using System.Security.Claims;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Configuration.MultiUser;
using Microsoft.AspNetCore.Http;
using Xunit;

namespace FendaVia.Em2s.Tests.Configuration
{
    [Collection(ConfigurationVersionsCollection.Name)]
    public class MultiUserDraftTests
    {
        [Fact]
        public void UsersChangeTheirOwnDraftsThatCloseIntoTheSharedVersionOrAreReset()
        {
            var accessor = new HttpContextAccessor();
            // A null user clears the context, so repositories read and write the shared version;
            // the non-null authentication type makes the identity authenticated.
            void As(string user) => accessor.HttpContext = user == null ? null
                : new DefaultHttpContext { User = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, user)], "test")) };
            // The accessor is registered as a service so the repositories can find the current
            // user through it.
            using var application = ConfigurationTestApplication.Start(configuration => configuration.RegisterService(typeof(IHttpContextAccessor), accessor));
            var manager = application.VersionManager;
            var version = ConfigurationTestApplication.CreateVersion(application);
            var shared = new ConfigurationTestThing { Id = Guid.NewGuid(), Name = "shared", Text = "shared" };
            var added = new ConfigurationTestThing { Id = Guid.NewGuid(), Name = "added" };
            // Each save uses its own repository and SaveChanges, so a later Read sees persisted
            // data for whichever user is set at that moment.
            void Save(Action<IConfigurationRepository> change)
            {
                using var repository = application.RepositoriesFactory.CreateConfigurationRepository(version);
                change(repository);
                repository.SaveChanges();
            }
            ConfigurationTestThing Read(Guid id)
            {
                using var repository = application.RepositoriesFactory.CreateConfigurationRepository(version);
                return repository.Get<ConfigurationTestThing>(id);
            }
            void Write(IConfigurationRepository repository, string text)
            {
                var thing = repository.Get<ConfigurationTestThing>(shared.Id);
                thing.Text = text;
                repository.Update(thing);
            }

            // No context is set yet, so this entity goes into the shared version itself.
            Save(repository => repository.Add(shared));
            As("alice");
            Save(repository => { Write(repository, "alice"); repository.Add(added); });
            As("bob");
            Save(repository => Write(repository, "bob"));

            // Each draft is seen by its user only.
            Assert.Equal(("bob", null), (Read(shared.Id).Text, Read(added.Id)));
            // The second user has one modified entity.
            Assert.Equal(new UserModificationStats(1, 1), manager.GetUserModificationStats());
            As(null);
            Assert.Equal(("shared", null), (Read(shared.Id).Text, Read(added.Id)));
            As("alice");
            Assert.Equal(("alice", "added"), (Read(shared.Id).Text, Read(added.Id).Name));
            // The first user has two: the updated shared entity and the added one.
            Assert.Equal(2, manager.GetUserModificationStats().NbOfModifiedEntities);

            // Alice's draft closes into the shared version; Bob's change of the same value is now in conflict.
            Assert.False(manager.CloseCurrent(new ConfigurationVersionClosingOptions()).HasErrors);
            // OpenLast reopens the version just closed; Read and the repositories below use it
            // from here on.
            version = manager.OpenLast();
            As(null);
            Assert.Equal(("alice", "added"), (Read(shared.Id).Text, Read(added.Id).Name));
            As("bob");
            using (var repository = application.RepositoriesFactory.CreateConfigurationRepository(version))
            {
                // The second user's draft still holds that user's own text, paired with the text
                // the first user closed.
                var conflict = Assert.Single(repository.GetAllConflictedEntities());
                Assert.Equal((shared.Id, "bob", "alice"), (conflict.EntityId, ((ConfigurationTestThing)conflict.UserVersion).Text, ((ConfigurationTestThing)conflict.LatestVersion).Text));
            }

            // Bob drops his draft.
            manager.DeleteCurrent();
            // Only the draft goes, so the second user now reads the closed value.
            Assert.Equal("alice", Read(shared.Id).Text);
            Assert.Equal(new UserModificationStats(0, 0), manager.GetUserModificationStats());

            As(null);
            // Without a user, DeleteCurrent removes the reopened version, so later tests start
            // with none current.
            manager.DeleteCurrent();
        }
    }
}
