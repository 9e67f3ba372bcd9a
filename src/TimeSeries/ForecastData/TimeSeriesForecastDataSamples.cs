namespace FendaVia.Em2s.TimeSeries.ForecastData
{
    /// <summary>
    /// The forecast data samples of a time series.
    /// </summary>
    /// <typeparam name="TValue">The type of the values.</typeparam>
    public sealed class TimeSeriesForecastDataSamples<TValue>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSeriesForecastDataSamples{TValue}"/> class.
        /// </summary>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="forecast">The forecast and its data samples, or <see langword="null"/> when there is none.</param>
        public TimeSeriesForecastDataSamples(ITimeSeries<TValue> timeSeries, ForecastDataSamples<TValue> forecast)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

            TimeSeries = timeSeries;
            Forecast = forecast;
        }

        /// <summary>
        /// Gets the time series.
        /// </summary>
        public ITimeSeries<TValue> TimeSeries { get; }

        /// <summary>
        /// Gets the forecast and its data samples, or <see langword="null"/> when there is none,
        /// as for a disabled time series.
        /// </summary>
        public ForecastDataSamples<TValue> Forecast { get; }
    }
}
