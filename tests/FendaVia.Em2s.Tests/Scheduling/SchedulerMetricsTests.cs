/*
 * Checks that a task's status and duration reach a meter listener. The listener is enabled only
 * for the scheduler meter. It keeps the last value per instrument, but only for measurements
 * tagged with the task name "measured". A 100 ms manual task is run and waited for. Observable
 * instruments are then polled until the duration appears.
 */
using System.Collections.Concurrent;
using System.Diagnostics.Metrics;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Metrics;
using FendaVia.Em2s.Tests.Configuration;
using Xunit;
using static FendaVia.Em2s.Tests.Scheduling.SchedulingSite;

namespace FendaVia.Em2s.Tests.Scheduling
{
    /// <summary>
    /// The scheduler metrics fed by the task events.
    /// </summary>
    [Collection(ConfigurationVersionsCollection.Name)]
    public class SchedulerMetricsTests
    {
        [Fact]
        public void TheDurationAndStatusOfATaskReachAMeterListener()
        {
            var measured = new ConcurrentDictionary<string, double>();
            using var listener = new MeterListener();
            // Enables measurement events only for instruments of the scheduler meter. Instruments
            // from other meters are never enabled.
            listener.InstrumentPublished = (instrument, l) =>
            {
                if (instrument.Meter.Name == SchedulerInstrumentations.MeterName)
                {
                    l.EnableMeasurementEvents(instrument);
                }
            };
            // Double and int instruments share one recorder, with int values widened to double.
            listener.SetMeasurementEventCallback<double>((instrument, value, tags, _) => Record(instrument, value, tags));
            listener.SetMeasurementEventCallback<int>((instrument, value, tags, _) => Record(instrument, value, tags));
            void Record(Instrument instrument, double value, ReadOnlySpan<KeyValuePair<string, object>> tags)
            {
                // A measurement counts only if one of its tags has key TaskName and value
                // "measured". Both key and value must match.
                if (tags.ToArray().Contains(new("TaskName", "measured")))
                {
                    // Overwrites earlier values, keeping the last one per instrument name.
                    measured[instrument.Name] = value;
                }
            }

            listener.Start();
            using var application = Create(new SchedulingTestModule());
            Start(application);
            IScheduler scheduler = application.ExecutionManager.CurrentContext.Scheduler;
            ITaskInstance instance = scheduler.Run(LocalizableString.FromString("measured"), new RecordingWorkflow(TimeSpan.FromMilliseconds(100)), new ManualTaskOptions());
            scheduler.Wait(instance.Id, TimeSpan.FromSeconds(10));

            // Observable instruments report only when polled, so each wait iteration polls them
            // before checking.
            Assert.True(WaitUntil(() =>
            {
                listener.RecordObservableInstruments();
                return measured.ContainsKey(SchedulerInstrumentations.TaskDurationGaugeName);
            }));
            // The status gauge carries the enum's numeric value.
            Assert.Equal((double)TaskInstanceStatus.Completed, measured[SchedulerInstrumentations.TaskStatusGaugeName]);
            // At least the 100 ms the workflow sleeps, and at most ten seconds, the wait limit
            // used above.
            Assert.InRange(measured[SchedulerInstrumentations.TaskDurationGaugeName], 100, 10000);
            Stop(application);
        }
    }
}
