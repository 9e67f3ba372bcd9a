/*
 * Tests the entity service in stateless mode against a configuration written by the host's
 * configure command. The example configuration is rewritten under fresh ids, with its two inflow
 * series parented to the total, and then configured. An execution application started with the
 * stateless setting then resolves the service in an application-context scope. Lookups by id, by
 * type, by hierarchy and by computed-series sources and targets are checked through sorted entity
 * names.
 */
using FendaVia.Em2s.CentralApplication.Agents;
using FendaVia.Em2s.Entities;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Host;
using FendaVia.Em2s.Tests.Configuration;
using FendaVia.Em2s.TimeSeries;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FendaVia.Em2s.Tests.Scheduling
{
    /// <summary>
    /// The entity service of the stateless mode, reading the entities of the configuration version.
    /// </summary>
    [Collection(ConfigurationVersionsCollection.Name)]
    public class EntityServiceTests
    {
        [Fact]
        public async Task InStatelessModeTheEntityServiceFindsConfiguredEntitiesByIdTypeHierarchyAndComputedSeriesSourcesAndTargets()
        {
            // The in-memory source is added after the test database settings, so its value for
            // this key takes precedence.
            IConfiguration settings = new ConfigurationBuilder().AddConfiguration(TestDatabase.Configuration)
                .AddInMemoryCollection(new Dictionary<string, string> { ["Em2s:Features:StatelessMode"] = "true" }).Build();
            // Deletes any current configuration version another test left, so configure starts
            // with none.
            using (var configurationApplication = ConfigurationTestApplication.Start())
            {
                if (configurationApplication.VersionManager.GetCurrent() != null)
                {
                    configurationApplication.VersionManager.DeleteCurrent();
                }
            }

            // The example, under new ids (so that each of its series is saved), its two sources below the sum in the hierarchy.
            string id = Guid.NewGuid().ToString()[..26];
            // Property XML giving an entity a parent reference to the entity whose id ends in
            // 0000000003, which is the total series.
            string parent = "<Property name='ParentReference'><EntityReference type='FendaVia.Em2s.EntityReference`1[[FendaVia.Em2s.EntityBase, FendaVia.Em2s]], FendaVia.Em2s' id='" + id + "0000000003' /></Property>";
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            // Swaps the example's id prefix for the new one. It then inserts the parent property
            // right after the opening of the entities whose ids end in 0000000001 and 0000000002.
            File.WriteAllText(path, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "example", "configuration.xml")).Replace("0e3b1a52-6c1f-4a57-9d35-1a", id)
                .Replace("0000000001\">", "0000000001\">" + parent).Replace("0000000002\">", "0000000002\">" + parent));
            // An exit code of 0 means configure succeeded. Its printed output is discarded.
            Assert.Equal(0, ConfigureCommand.Run(settings, path, new StringWriter()));
            File.Delete(path);

            var configuration = ExecutionApplicationConfiguration.CreateDefaultConfiguration(SiteApplication.Default);
            configuration.RegisterService(typeof(IConfiguration), settings);
            using var application = new ExecutionApplication(configuration);
            application.Start(new ExecutableApplicationStartInfo(Guid.NewGuid(), application.Site, Progress.None));
            using IServiceScope scope = application.GetService<IVersionedApplicationContext>().CreateApplicationContextScope();
            var service = scope.ServiceProvider.GetRequiredService<IEntityService>();
            static string[] Names(IEnumerable<IEntityBase> entities) => entities.Select(entity => entity.Name).Order().ToArray();

            // The 26-character prefix plus a ten-character suffix forms a full 36-character GUID
            // string.
            Guid total = Guid.Parse(id + "0000000003");
            ScalarTimeSeries found = await service.FindByIdAsync<ScalarTimeSeries>(Guid.Parse(id + "0000000001"));
            Assert.Equal(("Inflow A", "Total inflow"), (found.Name, found.Parent.Name));
            // Names are sorted, so the expected arrays are alphabetical whatever order the service
            // returns.
            Assert.Equal(["Daily mean inflow", "Inflow A", "Inflow B", "Total inflow"], Names(await service.FindAsync<ScalarTimeSeries>()));
            Assert.Equal(["Inflow A", "Inflow B"], Names(await service.FindAsync(new EntitiesHierarchyQuery { ParentEntityId = total }.AddEntityType<TimeSeriesBase>())));
            // The total's computed-series sources are its two inputs. Its only target is the daily
            // mean computed from it.
            Assert.Equal(["Inflow A", "Inflow B"], Names(await service.FindAsync(new GetComputedSeriesSourcesQuery(total))));
            Assert.Equal(["Daily mean inflow"], Names(await service.FindAsync(new GetComputedSeriesTargetsQuery(total))));
            SchedulingSite.Stop(application);
        }
    }
}
