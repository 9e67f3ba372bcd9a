/*
 * Starts and stops the execution application against the test database. Each test first closes a
 * configuration version through the application's own version manager, so Start loads it as the
 * last closed one. The tests check the order of execution states, a registered module's call
 * sequence and service, simulation handling, execution state saved and filled back on the next
 * start, entity store lookups, and per-version application context scopes. CreateApplication
 * builds the application with any extra registrations, and CloseVersion closes any version left
 * open, creates one, applies the change and closes it without validation.
 */
using FendaVia.Em2s.CentralApplication.Agents;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Tests.Configuration;
using FendaVia.Em2s.TimeSeries;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FendaVia.Em2s.Tests.Execution
{
    /// <summary>
    /// The execution application on the PostgreSQL that stubs/postgres/start runs; each test closes
    /// a configuration version of its own, which the application then loads as the last closed one.
    /// </summary>
    [Collection(ConfigurationVersionsCollection.Name)]
    public class ExecutionApplicationTests
    {
        /// <summary>
        /// One stop request with no progress reporting serves every test.
        /// </summary>
        private static readonly ExecutableApplicationStopInfo StopInfo = new(Progress.None);

        [Fact]
        public void StartLoadsTheLastClosedVersionAndStopStopsIt()
        {
            var thing = new ExecutionTestThing { Name = "thing", Text = "text" };
            using var application = CreateApplication();
            // The thing is saved in a freshly closed version, which Start then loads.
            CloseVersion(application, repository => repository.Add(thing));
            var states = new List<ExecutionState>();
            // States are recorded in the order the events fire.
            application.ExecutionManager.ExecutionStateChanged += (_, e) => states.Add(e.ExecutionState.State);

            application.Start(StartInfo(application));
            // The entity store holds the loaded entity with the text it was configured with.
            Assert.Equal("text", application.ExecutionManager.EntityStore.GetEntity<ExecutionTestThing>(thing.Id).Text);
            application.Stop(StopInfo);

            Assert.Equal(
                [ExecutionState.Loading, ExecutionState.Loaded, ExecutionState.Starting, ExecutionState.Running, ExecutionState.Stopping, ExecutionState.Stopped],
                states);
        }

        [Fact]
        public void AModuleIsCalledAtEachStepAndItsServicesAreGiven()
        {
            var module = new ExecutionTestModule();
            var series = new ScalarTimeSeries { Name = "series", Source = new UserInputTimeSeriesSource() };
            using var application = CreateApplication(configuration => configuration.RegisterModule("test", module));
            CloseVersion(application, repository => repository.Add(series));

            application.Start(StartInfo(application));
            // The module instance itself is served, not a different object.
            Assert.Same(module, application.GetService<ExecutionTestModule>());
            // Loading gives the series a TimeSeriesManager as its Manager.
            Assert.IsType<TimeSeriesManager>(application.ExecutionManager.EntityStore.GetEntity<ScalarTimeSeries>(series.Id).Manager);
            application.Stop(StopInfo);

            // The module sees setup, loading, starting and closing in this order, with Initialize
            // first and Dispose last.
            Assert.Equal(["Initialize", "Setup", "Loading", "Loaded", "Starting", "Started", "Closing", "Dispose"], module.Calls);
        }

        [Fact]
        public void SimulationsAreMadeDefaultCreatedUpdatedFoundAndDeleted()
        {
            using var application = CreateApplication();
            ConfigurationVersion version = CloseVersion(application, _ => { });
            ISimulationManager simulations = application.SimulationManager;

            // UpdateDefault makes the default simulation for the version, which GetDefault then
            // returns.
            Simulation byDefault = simulations.UpdateDefault(new DefaultSimulationSettings(version));
            Assert.Equal((byDefault.Id, version.Id), (simulations.GetDefault().Id, simulations.GetDefault().VersionId));

            // A second simulation on the same version is added, renamed and read back by id.
            var simulation = new Simulation(version.Id, "other");
            simulations.Add(simulation);
            simulation.Name = "renamed";
            simulations.Update(simulation);
            Assert.Equal("renamed", simulations.Get(new SimulationCriteria { SimulationId = simulation.Id }).Single().Name);

            simulations.Delete(simulation);
            Assert.Empty(simulations.Get(new SimulationCriteria { SimulationId = simulation.Id }));
            // Once deleted, the simulation can no longer be updated.
            Assert.Throws<InvalidOperationException>(() => simulations.Update(simulation));
        }

        [Fact]
        public void AnExecutionStateSavedIsFilledBackAtTheNextLoad()
        {
            var thing = new ExecutionTestThing { Name = "thing" };
            // The first application saves a changed counter to the execution repository and stops.
            using (var application = CreateApplication())
            {
                CloseVersion(application, repository => repository.Add(thing));
                application.Start(StartInfo(application));
                IEntityStore store = application.ExecutionManager.EntityStore;
                var loaded = store.GetEntity<ExecutionTestThing>(thing.Id);
                loaded.Counter = 42;
                store.ExecutionRepository.Save([loaded]);
                application.Stop(StopInfo);
            }

            // The second application closes no new version, so it loads the same one and the saved
            // counter is filled back onto the entity.
            using (var application = CreateApplication())
            {
                application.Start(StartInfo(application));
                Assert.Equal(42, application.ExecutionManager.EntityStore.GetEntity<ExecutionTestThing>(thing.Id).Counter);
                application.Stop(StopInfo);
            }
        }

        [Fact]
        public void TheStoreFindsEntitiesByIdTypeSingletonAndAttachment()
        {
            var owner = new ExecutionTestThing { Name = "owner" };
            var settings = new ExecutionTestSettings { Name = "settings" };
            AttachedEntityTag tag = AttachedEntityTag.Create("part", LocalizableString.FromString("Part"));
            ExecutionTestThing attached = null;
            using var application = CreateApplication(configuration => configuration.RegisterSingletonEntity<ExecutionTestSettings>());
            CloseVersion(application, repository =>
            {
                // Deleting any settings already in the version leaves the one added next as the
                // only one GetSingleton can find.
                repository.Delete(repository.FindAll<ExecutionTestSettings>());
                repository.Add(owner);
                repository.Add(settings);
                // TryAttachEntity creates the attached entity under the tag; the captured variable
                // keeps it for the checks made after closing.
                repository.TryAttachEntity(owner, tag, out attached);
            });

            application.Start(StartInfo(application));
            IEntityStore store = application.ExecutionManager.EntityStore;
            Assert.Equal("owner", store.GetEntity<ExecutionTestThing>(owner.Id).Name);
            Assert.Equal(settings.Id, store.GetSingleton<ExecutionTestSettings>().Id);
            // The attached entity is loaded as an ordinary entity of its type.
            Assert.Contains(store.GetAll<ExecutionTestThing>(), thing => thing.Id == attached.Id);
            // An unknown id gives null rather than an exception.
            Assert.Null(store.TryGetEntity(Guid.NewGuid()));
            // Asking for the owner's id as the wrong type throws.
            Assert.Throws<InvalidOperationException>(() => store.GetEntity<ExecutionTestSettings>(owner.Id));
            // The attached entity is found from its owner through the store and the tag.
            Assert.Equal(attached.Id, store.GetEntity(owner.Id).GetAttachedEntity<ExecutionTestThing>(store, tag).Id);
            application.Stop(StopInfo);
        }

        [Fact]
        public void AnApplicationContextScopeGivesTheServicesOfItsVersion()
        {
            using var application = CreateApplication();
            ConfigurationVersion previous = CloseVersion(application, _ => { });
            // Two versions are closed, and Start loads the later one.
            ConfigurationVersion last = CloseVersion(application, _ => { });
            application.Start(StartInfo(application));

            // A scope from the versioned context serves the loaded version and the store's
            // simulation.
            using (IServiceScope scope = application.GetService<IVersionedApplicationContext>().CreateApplicationContextScope())
            {
                var context = scope.ServiceProvider.GetRequiredService<IApplicationContext>();
                Assert.Equal((last.Id, application.ExecutionManager.EntityStore.Simulation.Id), (context.Version.Id, context.Simulation.Id));
            }

            // A context built for the earlier version serves that version instead.
            using (IServiceScope scope = new ConfigurationApplicationContext(application.GetService<System.IServiceProvider>(), previous).CreateApplicationContextScope())
            {
                Assert.Equal(previous.Id, scope.ServiceProvider.GetRequiredService<IApplicationContext>().Version.Id);
            }

            application.Stop(StopInfo);
        }

        /// <summary>
        /// Each start gets a new GUID and the application's site.
        /// </summary>
        private static ExecutableApplicationStartInfo StartInfo(ExecutionApplication application) => new(Guid.NewGuid(), application.Site, Progress.None);

        /// <summary>
        /// The default configuration, on the test database, with the test entities and the
        /// entity-saving contexts the configuration application registers (the tests write their
        /// versions through the execution application).
        /// </summary>
        private static ExecutionApplication CreateApplication(Action<ExecutionApplicationConfiguration> configure = null)
        {
            var configuration = ExecutionApplicationConfiguration.CreateDefaultConfiguration(SiteApplication.Default);
            // IConfiguration is taken from the test database settings.
            configuration.RegisterService(typeof(IConfiguration), TestDatabase.Configuration);
            configuration.RegisterService<IConfigurationRepositoryEntitySavingContextFactory, ConfigurationRepositoryEntitySavingContextFactory>();
            configuration.RegisterService<IConfigurationRepositoryEntityCreationContextFactory, ConfigurationRepositoryEntityCreationContextFactory>();
            // ExecutionTestThing is registered as an object type for every application built here.
            configuration.RegisterObject<ExecutionTestThing>();
            // Extra registrations run before the application is constructed, since the
            // configuration is passed to the constructor.
            configure?.Invoke(configuration);
            return new ExecutionApplication(configuration);
        }

        /// <summary>
        /// Creates a configuration version through the application, changes it and closes it (a
        /// version another test left open is closed first).
        /// </summary>
        private static ConfigurationVersion CloseVersion(ExecutionApplication application, Action<IConfigurationRepository> change)
        {
            IConfigurationVersionManager versions = application.ConfigurationVersionManager;
            var closing = new ConfigurationVersionClosingOptions { SkipValidation = true };
            // Any version left open by another test is closed first, without validation, so the
            // new version is created with none current.
            if (versions.GetCurrent() != null)
            {
                versions.CloseCurrent(closing);
            }

            // The N format gives 32 hex digits without hyphens, keeping each name unique.
            var version = new ConfigurationVersion("execution " + Guid.NewGuid().ToString("N"));
            // Create makes the new version current, and the CloseCurrent below closes it.
            versions.Create(version);
            using (IConfigurationRepository repository = application.RepositoriesFactory.CreateConfigurationRepository(version))
            {
                change(repository);
                repository.SaveChanges();
            }

            // Closing skips validation so the test entities need not pass it, and this version
            // becomes the last closed one that Start loads.
            versions.CloseCurrent(closing);
            return version;
        }
    }
}
