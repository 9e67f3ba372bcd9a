using System;

namespace FendaVia.Em2s.TimeSeries.ForecastData
{
    /// <summary>
    /// Represents a query of the forecasts made from <see cref="StartTime"/> to
    /// <see cref="EndTime"/>, both included.
    /// </summary>
    public sealed class ForecastIntervalQuery
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ForecastIntervalQuery"/> class.
        /// </summary>
        /// <param name="startTime">The earliest forecast time, in UTC and whole seconds.</param>
        /// <param name="endTime">The latest forecast time, in UTC and whole seconds; not before <paramref name="startTime"/>.</param>
        public ForecastIntervalQuery(DateTime startTime, DateTime endTime)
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
        /// Gets the earliest forecast time, included.
        /// </summary>
        public DateTime StartTime { get; }

        /// <summary>
        /// Gets the latest forecast time, included.
        /// </summary>
        public DateTime EndTime { get; }
    }
}
