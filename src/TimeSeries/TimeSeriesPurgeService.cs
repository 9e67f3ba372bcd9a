using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s.Execution;

using FendaVia.Em2s.Diagnostics;
namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// A service for purging time series data samples.
    /// </summary>
    public sealed class TimeSeriesPurgeService : ITimeSeriesPurgeService
    {
        private readonly IExecutionApplication application;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSeriesPurgeService"/> class.
        /// </summary>
        /// <param name="application">The execution application to use to find the time series managers.</param>
        /// <exception cref="ArgumentNullException"><paramref name="application" /> is <see langword="null"/>.</exception>
        public TimeSeriesPurgeService(IExecutionApplication application)
        {
            ValidationHelper.IsNotNull(application, nameof(application));

            this.application = application;
        }

        /// <summary>
        /// Gets the execution application to use to find the time series managers.
        /// </summary>
        public IExecutionApplication Application => application;

        /// <summary>
        /// Purges data samples with a given <paramref name="options"/>.
        /// </summary>
        /// <param name="options">The purge options to use.</param>
        /// <returns>
        /// A result with the number of purged data samples.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="options" /> is <see langword="null"/>.</exception>
        public PurgedDataSamplesResult Purge(PurgeOptions options)
        {
            ValidationHelper.IsNotNull(options, nameof(options));

            // One clock reading is used for all series, so every cutoff is computed against the
            // same instant.
            var currentUtcTimeInSeconds = Application.GetService<ITimeService>().GetCurrentUtcTimeInSeconds();

            // Keying by series means that a series listed twice in the options throws on Add.
            var timeSeries = new Dictionary<TimeSeriesBase, DataSamplesDeletionCriteria>();

            foreach (var timeSerieOptions in options.TimeSeries)
            {
                // A series with no retention range gets a cutoff of now, so all of its samples up
                // to one second before now are deleted. For example, with now at 10:00:00 and a
                // retention of 1 hour, the cutoff is 09:00:00.
                var minDate = timeSerieOptions.RetentionRange.HasValue ? currentUtcTimeInSeconds - timeSerieOptions.RetentionRange.Value : currentUtcTimeInSeconds;
                // toTime is one second before the cutoff, which keeps the sample stamped exactly
                // at the cutoff, 08:59:59 in the example above.
                var criteria = new DataSamplesDeletionCriteria(toTime: minDate.AddSeconds(-1));

                timeSeries.Add(timeSerieOptions.TimeSeries, criteria);
            }

            var parallelOptions = ParallelHelper.GetDefaultOptions();

            // Without a caller limit, the default parallel options apply.
            if (options.MaxDegreeOfParallelism != null)
            {
                parallelOptions.MaxDegreeOfParallelism = options.MaxDegreeOfParallelism.Value;
            }

            // Each series deletes its own samples, independently and possibly in parallel.
            var deletedDataSamples =
                ParallelHelper.ForEach(timeSeries, parallelOptions, timeSeries => timeSeries.Key.DeleteDataSamples(timeSeries.Value));

            // There is one result per series, carrying the count the deletion returned.
            return new PurgedDataSamplesResult(
                deletedDataSamples.Select(
                    ts => new PurgedTimeSeriesDataSamplesResult((TimeSeriesBase) ts.TimeSeries, ts.Count)
                )
            );
        }
    }
}
