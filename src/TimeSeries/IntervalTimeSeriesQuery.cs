using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents a query of the data samples from <see cref="StartTime"/> to
    /// <see cref="EndTime"/>, both included, in ascending time order.
    /// </summary>
    public sealed class IntervalTimeSeriesQuery : TimeSeriesQueryBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IntervalTimeSeriesQuery"/> class.
        /// </summary>
        /// <param name="startTime">The start of the interval, in UTC and whole seconds.</param>
        /// <param name="endTime">The end of the interval, in UTC and whole seconds; not before <paramref name="startTime"/>.</param>
        public IntervalTimeSeriesQuery(DateTime startTime, DateTime endTime)
        {
            ValidationHelper.IsUtcDateTime(startTime, nameof(startTime));
            ValidationHelper.HasNoMillisecond(startTime, nameof(startTime));
            ValidationHelper.IsUtcDateTime(endTime, nameof(endTime));
            ValidationHelper.HasNoMillisecond(endTime, nameof(endTime));
            ValidationHelper.IsGreaterOrEqualThan(endTime, startTime, nameof(endTime));

            StartTime = startTime;
            EndTime = endTime;
        }

        /// <summary>
        /// Gets the start of the interval, included.
        /// </summary>
        public DateTime StartTime { get; }

        /// <summary>
        /// Gets the end of the interval, included.
        /// </summary>
        public DateTime EndTime { get; }
    }
}
