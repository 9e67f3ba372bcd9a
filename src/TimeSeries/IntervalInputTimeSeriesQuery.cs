using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents a query to get inputs.
    /// </summary>
    internal sealed class IntervalInputTimeSeriesQuery
    {
        private readonly DateTime startTime;
        private readonly DateTime endTime;
        private readonly bool includeBeginningDataSample;
        private readonly bool includeEndingDataSample;

        /// <summary>
        /// Initializes a new instance of the <see cref="IntervalInputTimeSeriesQuery"/> class.
        /// </summary>
        /// <param name="intervalTime">The interval time.</param>
        /// <param name="includeBeginningDataSample">if set to <c>true</c> [include beginning data sample].</param>
        /// <param name="includeEndingDataSample">if set to <c>true</c> [include ending data sample].</param>
        /// <exception cref="ArgumentNullException"><paramref name="intervalTime"/> is <see langword="null"/>.</exception>
        public IntervalInputTimeSeriesQuery(FiniteIntervalTime intervalTime, bool includeBeginningDataSample, bool includeEndingDataSample)
            : this(intervalTime.Start, intervalTime.End, includeBeginningDataSample, includeEndingDataSample)
        {
            // The null check runs only after the chained constructor has already read Start and
            // End.
            intervalTime.IsNotNull(nameof(intervalTime));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IntervalInputTimeSeriesQuery"/> class.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="includeBeginningDataSample">if set to <c>true</c> [include beginning data sample].</param>
        /// <param name="includeEndingDataSample">if set to <c>true</c> [include ending data sample].</param>
        /// <exception cref="ArgumentException"><paramref name="startTime"/> is not UTC.</exception>
        /// <exception cref="ArgumentException"><paramref name="startTime"/> has millisecond <see cref="DateTime.Millisecond"/> greater than zero.</exception>
        /// <exception cref="ArgumentException"><paramref name="endTime"/> is not UTC.</exception>
        /// <exception cref="ArgumentException"><paramref name="endTime"/> has millisecond <see cref="DateTime.Millisecond"/> greater than zero.</exception>
        public IntervalInputTimeSeriesQuery(DateTime startTime, DateTime endTime, bool includeBeginningDataSample, bool includeEndingDataSample)
        {
            // Both bounds must be UTC with whole seconds, or construction throws
            // ArgumentException.
            startTime.IsUtcDateTime(nameof(startTime));
            startTime.HasNoMillisecond(nameof(startTime));
            endTime.IsUtcDateTime(nameof(endTime));
            endTime.HasNoMillisecond(nameof(endTime));

            this.startTime = startTime;
            this.endTime = endTime;
            this.includeBeginningDataSample = includeBeginningDataSample;
            this.includeEndingDataSample = includeEndingDataSample;
        }

        /// <summary>
        /// Gets the start time.
        /// </summary>
        /// <value>The start time.</value>
        public DateTime StartTime => startTime;

        /// <summary>
        /// Gets the end time.
        /// </summary>
        /// <value>The end time.</value>
        public DateTime EndTime => endTime;

        /// <summary>
        /// Gets a value indicating whether including beginning data sample.
        /// </summary>
        /// <value><c>true</c> if including beginning data sample; otherwise, <c>false</c>.</value>
        public bool IncludeBeginningDataSample => includeBeginningDataSample;

        /// <summary>
        /// Gets a value indicating whether including ending data sample.
        /// </summary>
        /// <value><c>true</c> if including ending data sample; otherwise, <c>false</c>.</value>
        public bool IncludeEndingDataSample => includeEndingDataSample;
    }
}
