using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.TimeSeries.ForecastData
{
    /// <summary>
    /// The data samples of a forecast.
    /// </summary>
    /// <typeparam name="TValue">The type of the values.</typeparam>
    public sealed class ForecastDataSamples<TValue>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ForecastDataSamples{TValue}"/> class.
        /// </summary>
        /// <param name="forecast">The forecast.</param>
        /// <param name="dataSamples">The data samples, copied in the given order.</param>
        public ForecastDataSamples(Forecast forecast, IEnumerable<DataSample<TValue>> dataSamples)
        {
            ValidationHelper.IsNotNull(forecast, nameof(forecast));
            ValidationHelper.IsNotNull(dataSamples, nameof(dataSamples));

            DataSample<TValue>[] copy = dataSamples.ToArray();
            ValidationHelper.AllItemsAreNotNull(copy, nameof(dataSamples));

            Forecast = forecast;
            DataSamples = copy;
        }

        /// <summary>
        /// Gets the forecast.
        /// </summary>
        public Forecast Forecast { get; }

        /// <summary>
        /// Gets the data samples.
        /// </summary>
        public IReadOnlyList<DataSample<TValue>> DataSamples { get; }
    }
}
