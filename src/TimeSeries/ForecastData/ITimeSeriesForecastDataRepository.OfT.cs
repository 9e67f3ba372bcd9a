using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s.TimeSeries.DataContainers;

namespace FendaVia.Em2s.TimeSeries.ForecastData
{
    /// <summary>
    /// Stores the forecast data samples of time series whose values are of type
    /// <typeparamref name="TValue"/>. A forecast of a time series holds one data sample per time.
    /// </summary>
    /// <typeparam name="TValue">The type of the values.</typeparam>
    public interface ITimeSeriesForecastDataRepository<TValue> : ITimeSeriesForecastDataRepository
    {
        /// <summary>
        /// Gets the data samples of one forecast of time series in the interval of a query, in
        /// ascending time order.
        /// </summary>
        /// <param name="dataContainer">The data container.</param>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="query">The query.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task whose result is the forecast data samples of each time series.</returns>
        Task<IReadOnlyList<TimeSeriesForecastDataSamples<TValue>>> GetDataSamplesAsync(TimeSeriesDataContainer dataContainer,
            IReadOnlyList<ITimeSeries<TValue>> timeSeries, TimeSeriesForecastDataIntervalQuery query,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Saves forecast data samples of time series; a data sample replaces the one stored at
        /// the same time in the same forecast.
        /// </summary>
        /// <param name="dataContainer">The data container.</param>
        /// <param name="timeSeriesForecastDataSamples">The forecast data samples of each time series.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task whose result is, for each time series, each data sample given and as it was stored.</returns>
        Task<SavedForecastDataSamplesResult<TValue>> SaveDataSamplesAsync(TimeSeriesDataContainer dataContainer,
            IReadOnlyList<TimeSeriesForecastDataSamples<TValue>> timeSeriesForecastDataSamples,
            CancellationToken cancellationToken = default);
    }
}
