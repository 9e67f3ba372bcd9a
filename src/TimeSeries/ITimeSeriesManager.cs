using FendaVia.Em2s.TimeSeries.DataContainers;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Time series management interface, representing the time series repository.
    /// </summary>
    public interface ITimeSeriesManager
    {
        /// <summary>
        /// Deletes data samples matching the specified criteria using the specified data container.
        /// </summary>
        /// <param name="criteria">Criteria of data samples to delete.</param>
        /// <param name="options">Time series data samples deletion options.</param>
        /// <param name="dataContainer">Target data container.</param>
        /// <param name="cancellationToken">
        /// Token that can be configured to request asynchronous operation cancellation:
        /// after cancellation the Task will end up in the Canceled state.
        /// </param>
        /// <returns>Task that returns deletion results.</returns>
        Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(TimeSeriesDataSamplesDeletionCriteria criteria, TimeSeriesDataSamplesDeletionOptions options, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

        /// <summary>
        /// Deletes data sample status records matching the specified criteria using the specified data container.
        /// </summary>
        /// <param name="criteria">Criteria of data samples to delete.</param>
        /// <param name="options">Options on how to delete data sample status records.</param>
        /// <param name="dataContainer">Target data container.</param>
        /// <param name="cancellationToken">
        /// Token that can be configured to request asynchronous operation cancellation:
        /// after cancellation the Task will end up in the Canceled state.
        /// </param>
        Task DeleteDataSamplesStatusRecordsAsync(TimeSeriesDataSamplesStatusRecordsDeletionCriteria criteria, TimeSeriesDataSamplesStatusRecordsDeletionOptions options, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a specific instant data samples.
        /// </summary>
        /// <param name="timeSeries">Time series to read.</param>
        /// <param name="query">Time series instant query.</param>
        /// <param name="dataContainer">Target data container.</param>
        /// <param name="cancellationToken">
        /// Token that can be configured to request asynchronous operation cancellation:
        /// after cancellation the Task will end up in the Canceled state.
        /// </param>
        /// <exception cref="ArgumentOutOfRangeException">Requested time span interval is too wide.</exception>
        /// <returns>Task that returns a list of <see cref="TimeSeriesDataSamples{TSQuery}"/> corresponding to the specified query.</returns>
        Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, InstantTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the multi time series traces which corresponds to the specified time series, query and confidence levels.
        /// </summary>
        /// <param name="timeSeries">Time series to read.</param>
        /// <param name="query">Time series time span query.</param>
        /// <param name="dataContainer">Target data container.</param>
        /// <param name="cancellationToken">
        /// Token that can be configured to request asynchronous operation cancellation:
        /// after cancellation the task will end up in the canceled state.
        /// </param>
        /// <returns>Task that returns a list of <see cref="TimeSeriesDataSamples{TSQuery}"/> corresponding to the specified parameters.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Requested time span interval is too wide.</exception>
        Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, IntervalTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the properties for the specified time series using the provided data container.
        /// </summary>
        /// <typeparam name="TValue">Value type.</typeparam>
        /// <param name="timeSeries">Target time series.</param>
        /// <param name="dataContainer">Target data container.</param>
        /// <param name="cancellationToken">
        /// Token that can be configured to request asynchronous operation cancellation:
        /// after cancellation the Task will end up in the Canceled state.
        /// </param>
        /// <returns>Task that returns the properties of the specified time series.</returns>
        Task<ITimeSeriesProperties> GetPropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

        /// <summary>
        /// Saves the specified time series data samples to the target data container.
        /// </summary>
        /// <param name="timeSeriesDataSamples">Time series data samples to save.</param>
        /// <param name="dataContainer">Target data container.</param>
        /// <param name="cancellationToken">
        /// Token that can be configured to request asynchronous operation cancellation:
        /// after cancellation the task will end up in the canceled state.
        /// </param>
        /// <returns>Task that returns the list of <see cref="DataSample"/> that were not saved.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="timeSeriesDataSamples"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="timeSeriesDataSamples"/> is empty.</exception>
        Task<SavedDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

        /// <summary>
        /// Saves the specified time series properties using the provided <see cref="TimeSeriesDataContainer"/>.
        /// </summary>
        /// <param name="timeSeries">Time series for which the properties are to be saved.</param>
        /// <param name="properties">Properties to be saved.</param>
        /// <param name="dataContainer">Target data container.</param>
        /// <param name="cancellationToken">
        /// Token that can be configured to request asynchronous operation cancellation:
        /// after cancellation the task will end up in the canceled state.
        /// </param>
        Task SavePropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, ITimeSeriesPersistableProperties properties, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);
    }
}
