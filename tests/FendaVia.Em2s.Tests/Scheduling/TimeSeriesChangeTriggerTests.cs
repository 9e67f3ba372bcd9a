/*
 * Checks that two tasks watching one series through time-series change triggers start only once
 * for a burst of saved samples, and that saves to another series start neither. The tasks are
 * registered from the test module's starting callback. They are then driven through the started
 * application's entity store. The test reads each task's recorded starts to check the counts and
 * the order of the two strategies.
 */
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Execution.Triggers.TimeSeriesChange;
using FendaVia.Em2s.Tests.Configuration;
using FendaVia.Em2s.TimeSeries;
using Xunit;
using static FendaVia.Em2s.Tests.Scheduling.SchedulingSite;

namespace FendaVia.Em2s.Tests.Scheduling
{
    /// <summary>
    /// Tasks triggered by the samples saved to the series they watch.
    /// </summary>
    [Collection(ConfigurationVersionsCollection.Name)]
    public class TimeSeriesChangeTriggerTests
    {
        [Fact]
        public void CalmAndImmediateTriggersRunTheirTaskOnceForABurstOfSavedSamples()
        {
            var watched = new ScalarTimeSeries { Name = "watched", Source = new UserInputTimeSeriesSource() };
            var other = new ScalarTimeSeries { Name = "other", Source = new UserInputTimeSeriesSource() };
            var (calm, immediate) = (new RecordingWorkflow(), new RecordingWorkflow());
            // RunImmediatelyAfterStartup is false so that no start-up run adds to the counted
            // starts. The watched series is looked up in the given store by Id, so the trigger
            // holds the store's entity and not the test's own object.
            ScheduledTaskOptions On(IEntityStore store, TimeSeriesChangeStrategyConfiguration strategy) =>
                new() { RunImmediatelyAfterStartup = false, Triggers = { new TimeSeriesChangeTaskTrigger(strategy, [store.GetEntity<ScalarTimeSeries>(watched.Id)]) } };
            using var application = Create(new SchedulingTestModule(context =>
            {
                // The calm strategy waits one second; the test expects its single start to come
                // after the immediate one's.
                context.RegisterTask(LocalizableString.FromString("calm"), calm, On(context.EntityStore, new CalmStrategyConfiguration { Delay = TimeSpan.FromSeconds(1) }));
                // The immediate strategy's five seconds, with changes ignored during them, cover
                // the whole burst below, so the later samples of the burst add no second run.
                context.RegisterTask(LocalizableString.FromString("immediate"), immediate, On(context.EntityStore, new ImmediateStrategyConfiguration { Delay = TimeSpan.FromSeconds(5), IgnoreChangesDuringDelayPeriod = true }));
            }));
            Start(application, watched, other);
            IEntityStore store = application.ExecutionManager.EntityStore;

            // Saving to the unwatched series must start neither task; the half-second wait gives
            // an immediate strategy time to have run had it reacted.
            store.GetEntity<ScalarTimeSeries>(other.Id).SaveDataSamples([new DataSample<double>(Utc(1), 1)]);
            Thread.Sleep(500);
            Assert.Empty(calm.Starts.Concat(immediate.Starts));

            // Three samples saved back to back form one burst for both triggers.
            for (int hour = 0; hour < 3; hour++)
            {
                store.GetEntity<ScalarTimeSeries>(watched.Id).SaveDataSamples([new DataSample<double>(Utc(1, hour), hour)]);
            }

            Assert.True(WaitUntil(() => calm.Starts.Count == 1 && immediate.Starts.Count == 1));
            // The extra wait lets any second, late start appear before the counts are checked
            // again.
            Thread.Sleep(500);
            Assert.Equal((1, 1), (calm.Starts.Count, immediate.Starts.Count));
            // The immediate task starts on the first change, while the calm one waits for the
            // burst to go quiet, so its start is the later one.
            Assert.True(immediate.Starts.Single() < calm.Starts.Single());
            Stop(application);
        }
    }
}
