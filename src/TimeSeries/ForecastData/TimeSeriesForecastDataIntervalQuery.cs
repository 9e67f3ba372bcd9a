using System;

namespace FendaVia.Em2s.TimeSeries.ForecastData
{
    /// <summary>
    /// Represents a query of the data samples of one forecast in an interval of time.
    /// </summary>
    public sealed class TimeSeriesForecastDataIntervalQuery
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSeriesForecastDataIntervalQuery"/> class.
        /// </summary>
        /// <param name="forecastTime">The time of the forecast, in UTC and whole seconds.</param>
        /// <param name="startTime">The start of the interval of the data samples, included.</param>
        /// <param name="endTime">The end of the interval of the data samples, included.</param>
        public TimeSeriesForecastDataIntervalQuery(DateTime forecastTime, DateTime startTime, DateTime endTime)
            : this(forecastTime, new IntervalTimeSeriesQuery(startTime, endTime))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSeriesForecastDataIntervalQuery"/> class.
        /// </summary>
        /// <param name="forecastTime">The time of the forecast, in UTC and whole seconds.</param>
        /// <param name="dataSamplesQuery">The query of the data samples of the forecast.</param>
        public TimeSeriesForecastDataIntervalQuery(DateTime forecastTime, IntervalTimeSeriesQuery dataSamplesQuery)
        {
            ValidationHelper.IsUtcDateTime(forecastTime, nameof(forecastTime));
            ValidationHelper.HasNoMillisecond(forecastTime, nameof(forecastTime));
            ValidationHelper.IsNotNull(dataSamplesQuery, nameof(dataSamplesQuery));

            ForecastTime = forecastTime;
            DataSamplesQuery = dataSamplesQuery;
        }

        /// <summary>
        /// Gets the time of the forecast.
        /// </summary>
        public DateTime ForecastTime { get; }

        /// <summary>
        /// Gets the query of the data samples of the forecast.
        /// </summary>
        public IntervalTimeSeriesQuery DataSamplesQuery { get; }
    }
}
