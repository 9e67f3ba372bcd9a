/*
 * Checks that a module's setup takes effect: the module is handed the application when it starts,
 * and auto-configuring a version gives the test thing its text and creates the missing singleton.
 */
using FendaVia.Em2s.Configuration;
using Xunit;

namespace FendaVia.Em2s.Tests.Configuration
{
    [Collection(ConfigurationVersionsCollection.Name)]
    public class AutoConfigurationTests
    {
        [Fact]
        public void AutoConfiguratorsThatAModuleRegistersRunAndMissingSingletonsAreCreated()
        {
            var module = new ConfigurationTestModule();
            using var application = ConfigurationTestApplication.Start(configuration => configuration.RegisterModule("test", module));
            Assert.Same(application, module.StartedIn);
            var version = ConfigurationTestApplication.CreateVersion(application);
            var thing = new ConfigurationTestThing { Id = Guid.NewGuid(), Name = "thing" };
            using (var repository = application.RepositoriesFactory.CreateConfigurationRepository(version))
            {
                repository.Add(thing);
                repository.SaveChanges();
            }

            // The registered auto-configurator sets Text to "auto" on things that have no text,
            // and the singleton appears even though the test saved none.
            application.VersionManager.AutoConfigure(new AutoConfigurationOptions());

            using (var repository = application.RepositoriesFactory.CreateConfigurationRepository(version))
            {
                Assert.Equal("auto", repository.Get<ConfigurationTestThing>(thing.Id).Text);
                Assert.NotNull(repository.GetSingleton<ConfigurationTestSingleton>());
            }

            // Deletes the open version so the next test in the collection can create its own.
            application.VersionManager.DeleteCurrent();
        }
    }
}
