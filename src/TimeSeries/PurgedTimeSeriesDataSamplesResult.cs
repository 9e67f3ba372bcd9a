using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents the result of a time series purge.
    /// </summary>
    public sealed class PurgedTimeSeriesDataSamplesResult
    {
        private TimeSeriesBase timeSeries;
        private int count;

        /// <summary>
        /// Initializes a new instance of the <see cref="PurgedTimeSeriesDataSamplesResult" /> class.
        /// </summary>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="count">The count of purged samples.</param>
        /// <exception cref="ArgumentNullException"><paramref name="timeSeries" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="count"/> should be greater or equal than zero.</exception>
        public PurgedTimeSeriesDataSamplesResult(TimeSeriesBase timeSeries, int count)
        {
            timeSeries.IsNotNull(nameof(timeSeries));
            // A count of zero is allowed, for a time series with nothing purged.
            count.IsGreaterOrEqualThan(0);
            this.timeSeries = timeSeries;
            this.count = count;
        }

        /// <summary>
        /// Gets the time series.
        /// </summary>
        /// <value>The time series.</value>
        public TimeSeriesBase TimeSeries => timeSeries;

        /// <summary>
        /// Gets the number of purged data samples.
        /// </summary>
        /// <value>The count of purged data samples.</value>
        public int Count => count;
    }
}
