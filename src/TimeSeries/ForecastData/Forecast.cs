using System;

namespace FendaVia.Em2s.TimeSeries.ForecastData
{
    /// <summary>
    /// A forecast of time series, identified by the time at which it was made.
    /// </summary>
    public sealed class Forecast
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Forecast"/> class.
        /// </summary>
        /// <param name="time">The time of the forecast, in UTC and whole seconds.</param>
        public Forecast(DateTime time)
        {
            ValidationHelper.IsUtcDateTime(time, nameof(time));
            ValidationHelper.HasNoMillisecond(time, nameof(time));

            Time = time;
        }

        /// <summary>
        /// Gets the time of the forecast.
        /// </summary>
        public DateTime Time { get; }
    }
}
