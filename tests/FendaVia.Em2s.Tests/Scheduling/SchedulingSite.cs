using FendaVia.Em2s.CentralApplication.Agents;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using Microsoft.Extensions.Configuration;

namespace FendaVia.Em2s.Tests.Scheduling
{
    /// <summary>
    /// An execution application on the test database with a <see cref="SchedulingTestModule"/>,
    /// started on a configuration version closed for the test.
    /// </summary>
    internal static class SchedulingSite
    {
        /// <summary>
        /// The default configuration on the test database (with the entity-saving contexts the
        /// configuration application registers, since the tests write their versions through the
        /// execution application), the test entities and the module.
        /// </summary>
        public static ExecutionApplication Create(SchedulingTestModule module, IDictionary<string, string> settings = null)
        {
            var configuration = ExecutionApplicationConfiguration.CreateDefaultConfiguration(SiteApplication.Default);
            configuration.RegisterService(typeof(IConfiguration), settings == null
                ? TestDatabase.Configuration
                : new ConfigurationBuilder().AddConfiguration(TestDatabase.Configuration).AddInMemoryCollection(settings).Build());
            configuration.RegisterService<IConfigurationRepositoryEntitySavingContextFactory, ConfigurationRepositoryEntitySavingContextFactory>();
            configuration.RegisterService<IConfigurationRepositoryEntityCreationContextFactory, ConfigurationRepositoryEntityCreationContextFactory>();
            configuration.RegisterObject<CountingTask>();
            configuration.RegisterModule("scheduling", module);
            return new ExecutionApplication(configuration);
        }

        /// <summary>
        /// Closes a version holding the entities given, and none of the task entities of the versions
        /// before (a version another test left open is closed first), then starts the application on it.
        /// </summary>
        public static void Start(ExecutionApplication application, params EntityBase[] entities)
        {
            IConfigurationVersionManager versions = application.ConfigurationVersionManager;
            var closing = new ConfigurationVersionClosingOptions { SkipValidation = true };
            if (versions.GetCurrent() != null)
            {
                versions.CloseCurrent(closing);
            }

            var version = new ConfigurationVersion("scheduling " + Guid.NewGuid().ToString("N"));
            versions.Create(version);
            using (IConfigurationRepository repository = application.RepositoriesFactory.CreateConfigurationRepository(version))
            {
                // The task entities an earlier test left would run too.
                repository.Delete(repository.FindAll<CountingTask>());
                foreach (EntityBase entity in entities)
                {
                    repository.Add(entity);
                }

                repository.SaveChanges();
            }

            versions.CloseCurrent(closing);
            application.Start(new ExecutableApplicationStartInfo(Guid.NewGuid(), application.Site, Progress.None));
        }

        public static void Stop(ExecutionApplication application) => application.Stop(new ExecutableApplicationStopInfo(Progress.None));

        /// <summary>Waits, at most ten seconds, until the condition holds.</summary>
        public static bool WaitUntil(Func<bool> condition)
        {
            return SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(10));
        }

        public static DateTime Utc(int day, int hour = 0) => new(2024, 1, day, hour, 0, 0, DateTimeKind.Utc);
    }
}
