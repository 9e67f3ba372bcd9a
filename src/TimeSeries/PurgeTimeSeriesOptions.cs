using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents the purge time series options.
    /// </summary>
    public sealed class PurgeTimeSeriesOptions
    {
        private TimeSeriesBase timeSeries;
        private TimeSpan? retentionRange;

        /// <summary>
        /// Initializes a new instance of the <see cref="PurgeTimeSeriesOptions"/> class.
        /// </summary>
        /// <param name="timeSeries">The time series.</param>
        /// <exception cref="ArgumentNullException"><paramref name="timeSeries" /> is <see langword="null" />.</exception>
        public PurgeTimeSeriesOptions(TimeSeriesBase timeSeries)
        {
            timeSeries.IsNotNull(nameof(timeSeries));
            this.timeSeries = timeSeries;
        }

        /// <summary>
        /// Gets the time series.
        /// </summary>
        /// <value>The time series.</value>
        public TimeSeriesBase TimeSeries => timeSeries;

        /// <summary>
        /// Gets or sets retention range of this time series.
        /// </summary>
        /// <value>The retention range of this time series.</value>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> is <see langword="null" />.</exception>
        public TimeSpan? RetentionRange
        {
            get { return retentionRange; }

            set
            {
                // A non-null retention range must have no millisecond part.
                value.HasNoMillisecond(nameof(value));

                retentionRange = value;
            }
        }
    }
}
