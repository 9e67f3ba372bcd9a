using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.TimeSeries.ForecastData
{
    /// <summary>
    /// The saved forecast data samples of a time series.
    /// </summary>
    /// <typeparam name="TValue">The type of the values.</typeparam>
    public sealed class SavedTimeSeriesForecastDataSamples<TValue>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SavedTimeSeriesForecastDataSamples{TValue}"/> class.
        /// </summary>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="forecast">The forecast.</param>
        /// <param name="dataSamples">The saved data samples, one per data sample given to save, in the same order.</param>
        public SavedTimeSeriesForecastDataSamples(ITimeSeries<TValue> timeSeries, Forecast forecast, IReadOnlyList<SavedDataSample<TValue>> dataSamples)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.IsNotNull(forecast, nameof(forecast));
            ValidationHelper.AllItemsAreNotNull(dataSamples, nameof(dataSamples));

            TimeSeries = timeSeries;
            Forecast = forecast;
            DataSamples = dataSamples.ToArray();
        }

        /// <summary>
        /// Gets the time series.
        /// </summary>
        public ITimeSeries<TValue> TimeSeries { get; }

        /// <summary>
        /// Gets the forecast.
        /// </summary>
        public Forecast Forecast { get; }

        /// <summary>
        /// Gets the saved data samples.
        /// </summary>
        public IReadOnlyList<SavedDataSample<TValue>> DataSamples { get; }
    }
}
