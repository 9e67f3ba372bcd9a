using FendaVia.Em2s.Collections;
using System;
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents the purge options.
    /// </summary>
    public sealed class PurgeOptions
    {
        private Collection<PurgeTimeSeriesOptions> timeSeries;
        [System.Obsolete("This field is used only with the obsolete ITimeSeriesPurgeService.Purge(Simulation, PurgeOptions, ITimeSeriesPurgeService) method.")]
        private TimeSpan? retentionRange;
        private int? maxDegreeOfParallelism;

        /// <summary>
        /// Initializes a new instance of the <see cref="PurgeOptions" /> class.
        /// </summary>
        public PurgeOptions()
        {
            // The collection rejects null items, so every entry in TimeSeries is non-null.
            timeSeries = new NonNullItemCollection<PurgeTimeSeriesOptions>();
        }

        /// <summary>
        /// Gets or sets the retention range.
        /// </summary>
        /// <value>The retention range.</value>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> is <see langword="null" />.</exception>
        [System.Obsolete("This property is used only with the obsolete ITimeSeriesPurgeService.Purge(Simulation, PurgeOptions, ITimeSeriesPurgeService) method.")]
        public TimeSpan? RetentionRange
        {
            get { return retentionRange; }

            set
            {
                // Null is passed to the millisecond check; a non-null range must have no
                // millisecond part.
                value.HasNoMillisecond(nameof(value));
                retentionRange = value;
            }
        }

        /// <summary>
        /// Gets or sets the maximum degree of parallelism.
        /// </summary>
        /// <value>The maximum degree of parallelism.</value>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="value" /> should be greater or equal than zero.</exception>
        public int? MaxDegreeOfParallelism
        {
            get { return maxDegreeOfParallelism; }

            set
            {
                // The value goes through an id validity check before it is stored.
                value.IsValidId(nameof(value));
                maxDegreeOfParallelism = value;
            }
        }

        /// <summary>
        /// Gets the time series.
        /// </summary>
        /// <value>The time series.</value>
        public Collection<PurgeTimeSeriesOptions> TimeSeries => timeSeries;
    }
}
