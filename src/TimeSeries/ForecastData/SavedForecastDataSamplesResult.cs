using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.TimeSeries.ForecastData
{
    /// <summary>
    /// The result of saving forecast data samples of several time series.
    /// </summary>
    /// <typeparam name="TValue">The type of the values.</typeparam>
    public sealed class SavedForecastDataSamplesResult<TValue>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SavedForecastDataSamplesResult{TValue}"/> class.
        /// </summary>
        /// <param name="timeSeries">The saved data samples of each time series, in the order the time series were given.</param>
        public SavedForecastDataSamplesResult(IEnumerable<SavedTimeSeriesForecastDataSamples<TValue>> timeSeries)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

            TimeSeries = timeSeries.ToArray();
        }

        /// <summary>
        /// Gets the saved data samples of each time series.
        /// </summary>
        public IReadOnlyList<SavedTimeSeriesForecastDataSamples<TValue>> TimeSeries { get; }
    }
}
