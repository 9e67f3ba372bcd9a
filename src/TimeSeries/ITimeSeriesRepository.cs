using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s.TimeSeries.DataContainers;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Stores the data samples and the properties of time series whose values are of type
    /// <typeparamref name="TValue"/>. A time series holds one data sample per time. The methods
    /// taking several time series return one result per time series, in the given order.
    /// </summary>
    /// <typeparam name="TValue">The type of the values.</typeparam>
    public interface ITimeSeriesRepository<TValue> : IDisposable
    {
        /// <summary>
        /// Gets the data samples of time series in the interval of a query, in ascending time
        /// order.
        /// </summary>
        /// <param name="dataContainer">The data container.</param>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="query">The query.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task whose result is the data samples of each time series.</returns>
        Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync(TimeSeriesDataContainer dataContainer,
            IReadOnlyList<ITimeSeries<TValue>> timeSeries, IntervalTimeSeriesQuery query, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the data samples of time series next to the instant of a query: at or before it,
        /// newest first, or at or after it, oldest first.
        /// </summary>
        /// <param name="dataContainer">The data container.</param>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="query">The query.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task whose result is the data samples of each time series.</returns>
        Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync(TimeSeriesDataContainer dataContainer,
            IReadOnlyList<ITimeSeries<TValue>> timeSeries, InstantTimeSeriesQuery query, CancellationToken cancellationToken = default);

        /// <summary>
        /// Saves data samples of time series; a data sample replaces the one stored at the same
        /// time.
        /// </summary>
        /// <param name="dataContainer">The data container.</param>
        /// <param name="timeSeriesDataSamples">The data samples of each time series.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task whose result is, for each time series, each data sample given and as it was stored.</returns>
        Task<SavedDataSamplesResult<TValue>> SaveDataSamplesAsync(TimeSeriesDataContainer dataContainer,
            IReadOnlyList<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples, CancellationToken cancellationToken = default);

        /// <summary>
        /// Deletes data samples of time series, with their status records.
        /// </summary>
        /// <param name="dataContainer">The data container.</param>
        /// <param name="criteria">The data samples to delete.</param>
        /// <param name="options">The deletion options.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task whose result is the number of data samples deleted from each time series.</returns>
        Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(TimeSeriesDataContainer dataContainer,
            TimeSeriesDataSamplesDeletionCriteria criteria, TimeSeriesDataSamplesDeletionOptions options,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Deletes status records of data samples of time series.
        /// </summary>
        /// <param name="dataContainer">The data container.</param>
        /// <param name="criteria">The status records to delete.</param>
        /// <param name="options">The deletion options.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task that represents the deletion.</returns>
        Task DeleteDataSamplesStatusRecordsAsync(TimeSeriesDataContainer dataContainer,
            TimeSeriesDataSamplesStatusRecordsDeletionCriteria criteria, TimeSeriesDataSamplesStatusRecordsDeletionOptions options,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the stored properties of a time series.
        /// </summary>
        /// <param name="dataContainer">The data container.</param>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task whose result is the properties.</returns>
        Task<ITimeSeriesProperties> GetPropertiesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries<TValue> timeSeries,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Saves the properties of a time series.
        /// </summary>
        /// <param name="dataContainer">The data container.</param>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="properties">The properties to save.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task that represents the saving.</returns>
        Task SavePropertiesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries<TValue> timeSeries,
            ITimeSeriesPersistableProperties properties, CancellationToken cancellationToken = default);
    }
}
