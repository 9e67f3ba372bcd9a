using FendaVia.Em2s.TimeSeries.DataContainers;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Em2s.TimeSeries.ForecastData
{
    /// <summary>
    /// Time series forecast data management interface, representing the time series repository.
    /// </summary>
    public interface ITimeSeriesForecastDataManager
    {
        /// <summary>
        /// Gets a specific forecast trace value.
        /// </summary>
        /// <param name="timeSeries">The forecast time series to read.</param>
        /// <param name="query">The description of the traces to take into account.</param>
        /// <param name="dataContainer">Target data container.</param>
        /// <param name="cancellationToken">Token that can be configured to request asynchronous operation cancellation: after cancellation the Task will end up in the Canceled state.</param>
        /// <exception cref="ArgumentOutOfRangeException">Requested time span interval is too wide</exception>
        Task<IReadOnlyList<TimeSeriesForecastDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, TimeSeriesForecastDataIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a set of TimeSeriesBase and their most recent Trace collection matching the specified criteria.
        /// </summary>
        /// <param name="timeSeries">The set of TimeSeries for the search of the forecast.</param>
        /// <returns>The set of TimeSeriesBase and their most recent Trace collection which match the criteria.</returns>
        Task<IReadOnlyList<TimeSeriesForecasts>> GetForecastsAsync(IReadOnlyList<TimeSeriesBase> timeSeries, ForecastIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

        /// <summary>
        /// Saves the specified time series data samples to the target data container.
        /// </summary>
        /// <param name="timeSeriesForecastDataSamples">Time series data samples to save</param>
        /// <param name="dataContainer">DBMS service</param>
        /// <param name="cancellationToken">
        /// Token that can be configured to request asynchronous operation cancellation:
        /// after cancellation the task will end up in the canceled state.
        /// </param>
        Task<SavedForecastDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesForecastDataSamples<TValue>> timeSeriesForecastDataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

    }
}
