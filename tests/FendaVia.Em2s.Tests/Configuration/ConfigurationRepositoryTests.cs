/*
 * Runs entities through one version across three repositories: create and add, then read, update
 * and delete, then list. Each repository saves before it is disposed, and the next one reads what
 * was saved.
 */
using FendaVia.Em2s.Configuration;
using Xunit;

namespace FendaVia.Em2s.Tests.Configuration
{
    [Collection(ConfigurationVersionsCollection.Name)]
    public class ConfigurationRepositoryTests
    {
        [Fact]
        public void EntitiesAreCreatedAddedUpdatedDeletedAndReadInAVersion()
        {
            using var application = ConfigurationTestApplication.Start(configuration => configuration.RegisterSingletonEntity<ConfigurationTestSingleton>());
            var version = ConfigurationTestApplication.CreateVersion(application);
            var factory = application.GetService<IConfigurationRepositoriesFactory>();

            ConfigurationTestThing first, second;
            using (var repository = factory.CreateConfigurationRepository(version))
            {
                // CreateEntity builds a ConfigurationTestThing named "first" from the criteria,
                // and it is added to the repository below.
                first = (ConfigurationTestThing)repository.CreateEntity(new CreateEntityObjectCriteria(typeof(ConfigurationTestThing), null, "first"));
                first.Text = "a";
                first.Tags.Add("x");
                second = new ConfigurationTestThing { Id = Guid.NewGuid(), Name = "second" };
                // The reference is set by id alone, and the read below checks that the id comes
                // back.
                second.Other.Id = first.Id;
                repository.Add(first);
                repository.Add(second);
                repository.Add(new ConfigurationTestSingleton { Id = Guid.NewGuid(), Name = "single", Text = "one" });
                repository.SaveChanges();
            }

            using (var repository = factory.CreateConfigurationRepository(version))
            {
                var read = repository.Get<ConfigurationTestThing>(first.Id);
                // The name, the text and the one tag come back after the round trip.
                Assert.Equal(("first", "a", "x"), (read.Name, read.Text, string.Join(",", read.Tags)));
                Assert.Equal(first.Id, repository.Get<ConfigurationTestThing>(second.Id).Other.Id);

                read.Text = "b";
                // An update and a delete go into the same save.
                repository.Update(read);
                repository.Delete(second.Id);
                repository.SaveChanges();
            }

            using (var repository = factory.CreateConfigurationRepository(version))
            {
                var things = repository.FindAll<ConfigurationTestThing>();
                Assert.Equal("b", things.Single(thing => thing.Id == first.Id).Text);
                Assert.DoesNotContain(things, thing => thing.Id == second.Id);
                // The singleton, registered at start, is read back by type without an id.
                Assert.Equal("one", repository.GetSingleton<ConfigurationTestSingleton>().Text);
            }

            application.VersionManager.DeleteCurrent();
        }
    }
}
