using FendaVia.Em2s.Entities;
using FendaVia.Em2s.Tests.Configuration;
using FendaVia.Em2s.TimeSeries;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static FendaVia.Em2s.Tests.Scheduling.SchedulingSite;

namespace FendaVia.Em2s.Tests.Scheduling
{
    /// <summary>
    /// The entity service of the stateless mode, reading the entities of the configuration version.
    /// </summary>
    [Collection(ConfigurationVersionsCollection.Name)]
    public class EntityServiceTests
    {
        [Fact]
        public async Task InStatelessModeTheEntityServiceFindsEntitiesByIdTypeHierarchyAndComputedSeriesSourcesAndTargets()
        {
            var folder = new StatelessFolder { Name = "folder" };
            var (a, b) = (new ScalarTimeSeries { Name = "a", Parent = folder, Source = new UserInputTimeSeriesSource() }, new ScalarTimeSeries { Name = "b", Parent = folder, Source = new UserInputTimeSeriesSource() });
            var sum = new ScalarTimeSeries { Name = "sum", ComputeMethod = new ScalarAggregation { AggregateType = AggregateType.Sum, Input = { a, b } } };
            using var application = Create(new SchedulingTestModule(), new Dictionary<string, string> { ["Em2s:Features:StatelessMode"] = "true" });
            Start(application, folder, a, b, sum);
            using IServiceScope scope = application.GetService<IVersionedApplicationContext>().CreateApplicationContextScope();
            var service = scope.ServiceProvider.GetRequiredService<IEntityService>();
            static string[] Names(IEnumerable<IEntityBase> entities) => entities.Select(entity => entity.Name).Order().ToArray();

            ScalarTimeSeries found = await service.FindByIdAsync<ScalarTimeSeries>(a.Id);
            Assert.Equal(("a", "folder"), (found.Name, found.Parent.Name));
            Assert.Contains(sum.Id, (await service.FindAsync<ScalarTimeSeries>()).Select(series => series.Id));
            Assert.Equal(["a", "b"], Names(await service.FindAsync(new EntitiesHierarchyQuery { ParentEntityId = folder.Id }.AddEntityType<TimeSeriesBase>())));
            Assert.Equal(["a", "b"], Names(await service.FindAsync(new GetComputedSeriesSourcesQuery(sum.Id))));
            Assert.Equal(["sum"], Names(await service.FindAsync(new GetComputedSeriesTargetsQuery(b.Id))));
            Stop(application);
        }
    }
}
