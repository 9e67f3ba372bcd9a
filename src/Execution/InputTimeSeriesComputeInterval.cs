using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Represents a time series with the interval time to compute.
    /// </summary>
    public sealed class InputTimeSeriesComputeInterval
    {
        /// <summary>
        /// Holds a series and the interval to compute for it. Both ends must be UTC with zero
        /// milliseconds, which the constructor checks.
        /// </summary>
        private readonly TimeSeriesBase timeSeries;
        private readonly FiniteIntervalTime interval;

        /// <summary>
        /// Initializes a new instance of the <see cref="InputTimeSeriesComputeInterval"/> class.
        /// </summary>
        /// <param name="timeSeries">Time series.</param>
        /// <param name="startTime">Start time of the interval to compute.</param>
        /// <param name="endTime">End time of the interval to compute.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="timeSeries"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <para><paramref name="startTime"/> is not UTC.</para>
        /// <para>-or-</para>
        /// <para><paramref name="endTime"/> is not UTC.</para>
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="startTime"/> has non-zero millisecond.
        /// </exception>
        public InputTimeSeriesComputeInterval(TimeSeriesBase timeSeries, DateTime startTime, DateTime endTime)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.IsUtcDateTime(startTime, nameof(startTime));
            // Both ends are checked for milliseconds, although the exception docs mention only
            // startTime.
            ValidationHelper.HasNoMillisecond(startTime, nameof(startTime));
            ValidationHelper.IsUtcDateTime(endTime, nameof(endTime));
            ValidationHelper.HasNoMillisecond(endTime, nameof(endTime));
            this.timeSeries = timeSeries;
            // Any ordering rule between start and end is left to FiniteIntervalTime. Nothing here
            // checks it.
            interval = new FiniteIntervalTime(startTime, endTime);
        }

        /// <summary>
        /// Gets the time series.
        /// </summary>
        public TimeSeriesBase TimeSeries
        {
            get { return timeSeries; }
        }

        /// <summary>
        /// Gets the start time of the interval to compute.
        /// </summary>
        public DateTime StartTime
        {
            get { return IntervalTime.Start; }
        }

        /// <summary>
        /// Gets the end time of the interval to compute.
        /// </summary>
        public DateTime EndTime
        {
            get { return IntervalTime.End; }
        }

        /// <summary>
        /// Kept internal so the strategy can work with the interval object directly.
        /// </summary>
        internal FiniteIntervalTime IntervalTime
        {
            get { return interval; }
        }

        /// <summary>
        /// Returns a string that represents the current instance.
        /// </summary>
        /// <returns>
        /// A string that represents the current instance.
        /// </returns>
        public override string ToString()
        {
            return StringHelper.FormatCurrentCulture("{0}: {1} => {2} (Id: {3}, Mnemonic: {4})",
                TimeSeries.Name, StartTime, EndTime, TimeSeries.Id, TimeSeries.Mnemonic);
        }
    }
}
