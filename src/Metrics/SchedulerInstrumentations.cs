/*
 * Publishes three gauges on one meter: duration, status and progress of scheduled tasks. Each Set
 * method stores the latest measurement for a task name in a concurrent dictionary, tagged with
 * that name. When a listener collects, each gauge's callback reports the current values of its own
 * dictionary. Entries are only replaced and never removed, so a task's last value keeps being
 * reported.
 */
namespace FendaVia.Em2s.Metrics
{
    using System.Collections.Concurrent;
    using System.Diagnostics.Metrics;
    using FendaVia.Em2s.Execution;

    internal class SchedulerInstrumentations
    {
        public const string MeterName = "Em2s.Scheduler";

        public const string TaskDurationGaugeName = "em2s_scheduler_task_duration";

        public const string TaskStatusGaugeName = "em2s_scheduler_task_status";

        public const string TaskProgressGaugeName = "em2s_scheduler_task_progress";

        private const string TaskNameTag = "TaskName";

        private readonly ObservableGauge<double> taskDurationGauge;

        private readonly ObservableGauge<double> taskProgressGauge;

        private readonly ObservableGauge<int> taskStatusGauge;

        private readonly ConcurrentDictionary<string, Measurement<double>> taskDuration = new ConcurrentDictionary<string, Measurement<double>>();

        private readonly ConcurrentDictionary<string, Measurement<double>> taskProgress = new ConcurrentDictionary<string, Measurement<double>>();

        private readonly ConcurrentDictionary<string, Measurement<int>> taskStatus = new ConcurrentDictionary<string, Measurement<int>>();

        public SchedulerInstrumentations(IMeterFactory meterFactory)
        {
            var meter = meterFactory.Create(MeterName);

            this.taskDurationGauge = meter.CreateObservableGauge(TaskDurationGaugeName, () => this.taskDuration.Values, unit: "ms", description: "Total duration of a scheduled task.");
            this.taskStatusGauge = meter.CreateObservableGauge(TaskStatusGaugeName, () => this.taskStatus.Values, unit: "status", description: "Status of scheduled tasks.");
            this.taskProgressGauge = meter.CreateObservableGauge(TaskProgressGaugeName, () => this.taskProgress.Values, unit: "%", description: "Percentage of task progress.");
        }

        public void SetTaskDuration(string taskName, double duration)
        {
            var measurement = CreateMeasurement(duration, taskName);

            // The add value and the update factory are the same measurement, so the newest call
            // wins. For example, setting 120 and then 80 for one task reports only 80.
            this.taskDuration.AddOrUpdate(taskName, measurement, (_, _) => measurement);
        }

        public void SetTaskStatus(string taskName, TaskInstanceStatus status)
        {
            // Status is reported as the enum's integer value, so the gauge carries the number and
            // not the name.
            var measurement = CreateMeasurement((int)status, taskName);

            this.taskStatus.AddOrUpdate(taskName, measurement, (_, _) => measurement);
        }

        public void SetTaskProgress(string taskName, double progress)
        {
            var measurement = CreateMeasurement(progress, taskName);

            this.taskProgress.AddOrUpdate(taskName, measurement, (_, _) => measurement);
        }

        /// <summary>
        /// Each measurement carries the single TaskName tag, so series from different tasks stay
        /// separate in the same gauge.
        /// </summary>
        private Measurement<T> CreateMeasurement<T>(T value, string tagValue)
            where T : struct
            => new(value, [new(TaskNameTag, tagValue)]);
    }
}
