using System.Globalization;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Host
{
    /// <summary>
    /// The example's user part: when the application starts, a task saves the samples of a file
    /// (lines of "series name;UTC time;value") to the sources of the series they name, through their
    /// validators and gap fillers, then computes the series that depend on them and prints their
    /// values.
    /// </summary>
    internal sealed class SamplesModule : IExecutionApplicationModule, IAsyncTaskWorkflow
    {
        private readonly string path;
        private readonly TextWriter output;

        /// <summary>
        /// Creates the module.
        /// </summary>
        /// <param name="path">The samples file.</param>
        /// <param name="output">Where to print what was computed.</param>
        public SamplesModule(string path, TextWriter output)
        {
            this.path = path;
            this.output = output;
        }

        /// <inheritdoc />
        public void Initialize(EntityApplicationModuleInitializationContext context)
        {
        }

        /// <inheritdoc />
        public void Setup(ExecutionApplicationModuleSetup setup)
        {
        }

        /// <inheritdoc />
        public void Loading(IExecutionApplicationModuleLoadingContext context)
        {
        }

        /// <inheritdoc />
        public void Loaded(IExecutionApplicationModuleLoadedContext context)
        {
        }

        /// <summary>
        /// Registers the task that saves the samples and computes, right after the start and then daily.
        /// </summary>
        public void Starting(IExecutionApplicationModuleStartingContext context)
        {
            var options = new ScheduledTaskOptions { RunImmediatelyAfterStartup = true };
            options.Triggers.Add(new ScheduledTaskTrigger(new DailyRecurringPeriodConfiguration().Build()));
            context.RegisterTask(LocalizableString.FromString("Save samples and compute"), this, options);
        }

        /// <inheritdoc />
        public void Started(IExecutionApplicationModuleStartedContext context)
        {
        }

        /// <inheritdoc />
        public void Closing(IExecutionApplicationModuleClosingContext context)
        {
        }

        /// <summary>
        /// Saves the samples, then computes from them and prints the computed values.
        /// </summary>
        public async Task ExecuteAsync(ITaskExecutionContext context)
        {
            var series = context.EntityStore.GetAll<ScalarTimeSeries>().ToDictionary(s => s.Name);
            var samples = File.ReadLines(this.path)
                .Where(line => !string.IsNullOrWhiteSpace(line))
                .Select(line => line.Split(';'))
                .Select(fields => (Series: series[fields[0]], Sample: new DataSample<double>(
                    DateTime.Parse(fields[1], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
                    double.Parse(fields[2], CultureInfo.InvariantCulture))))
                .GroupBy(s => s.Series, s => s.Sample)
                .ToList();

            var options = new InputTimeSeriesComputeOptions();
            foreach (var group in samples)
            {
                var saved = group.OrderBy(sample => sample.Time).ToList();
                await group.Key.Source.SaveDataSamplesAsync(saved);
                this.output.WriteLine($"Saved {saved.Count} samples to \"{group.Key.Name}\".");
                options.TimeSeries.Add(new InputTimeSeriesComputeInterval(group.Key, saved[0].Time, saved[^1].Time));
            }

            var results = context.ExecutionContext.ComputeManager.Compute(options);
            foreach (var computed in results.ComputedTimeSeries)
            {
                var interval = computed.IntervalsTime.Aggregate(FiniteIntervalTime.Merge);
                var values = ((ScalarTimeSeries)computed.TimeSeries).GetDataSamples(new IntervalTimeSeriesQuery(interval.Start, interval.End))
                    .Select(sample => $"{sample.Time:u} {(sample.IsMissing ? "missing" : sample.IsValid ? sample.Value.ToString(CultureInfo.InvariantCulture) : "invalid")}");
                this.output.WriteLine($"Computed \"{computed.TimeSeries.Name}\": {string.Join(", ", values)}");
            }

            foreach (var faulted in results.FaultedTimeSeries)
            {
                this.output.WriteLine($"Failed to compute \"{faulted.TimeSeries.Name}\".");
            }
        }
    }
}
