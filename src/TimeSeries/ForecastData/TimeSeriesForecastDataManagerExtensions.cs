using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.DataContainers;

namespace FendaVia.Em2s.TimeSeries.ForecastData
{
	/// <summary>
	/// Provides extension methods for the <see cref="ITimeSeriesForecastDataManager"/> interface.
	/// </summary>
	public static class TimeSeriesForecastDataManagerExtensions
	{
		#region GetForecasts

		/// <summary>
		/// Requests forecasts for the specified time series, according to the supplied <see cref="ForecastIntervalQuery"/>.
		/// </summary>
		/// <param name="manager">The target manager.</param>
		/// <param name="timeSeries">The time series to retrieve data samples for.</param>
		/// <param name="query">An object describing the period and other aspects of the query.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The time series forecasts.</returns>
		public static Task<IReadOnlyList<Forecast>> GetForecastsAsync (this ITimeSeriesForecastDataManager manager, TimeSeriesBase timeSeries, ForecastIntervalQuery query, CancellationToken cancellationToken = default)
		{
			ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
			ValidationHelper.IsNotNull(query, nameof(query));

			// The null container makes this call resolve to the overload that takes a container.
			// That overload lets the manager pick its default container.
			return manager.GetForecastsAsync(timeSeries, query, null, cancellationToken);
		}

		/// <summary>
		/// Requests forecasts for the specified time series, according to the supplied <see cref="ForecastIntervalQuery"/>.
		/// </summary>
		/// <param name="manager">The target manager.</param>
		/// <param name="timeSeries">The time series to retrieve data samples for.</param>
		/// <param name="query">An object describing the period and other aspects of the query.</param>
		/// <param name="dataContainer">The data container, if specified forecasts are only retrieved from that container. Otherwise the system will retrieve and use a container implicitly.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The time series forecasts.</returns>
		public static async Task<IReadOnlyList<Forecast>> GetForecastsAsync (this ITimeSeriesForecastDataManager manager, TimeSeriesBase timeSeries, ForecastIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
		{
			ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
			ValidationHelper.IsNotNull(query, nameof(query));

			var forecasts = await manager.GetForecastsAsync(new[] { timeSeries }, query, dataContainer, cancellationToken).ConfigureAwait(false);
			// The single series is sent as a one-element batch, so its result is always at index
			// 0. With TimeSeriesForecastDataManager, a disabled series yields an empty list here
			// rather than an exception.
			return forecasts[0].Forecasts;
		}

		/// <summary>
		/// Requests forecasts for the specified time series, according to the supplied <see cref="ForecastIntervalQuery"/>.
		/// </summary>
		/// <param name="manager">The target manager.</param>
		/// <param name="timeSeries">The time series to retrieve data samples for.</param>
		/// <param name="query">An object describing the period and other aspects of the query.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The time series forecasts.</returns>
		public static Task<IReadOnlyList<TimeSeriesForecasts>> GetForecastsAsync (this ITimeSeriesForecastDataManager manager, IReadOnlyList<TimeSeriesBase> timeSeries, ForecastIntervalQuery query, CancellationToken cancellationToken = default)
		{
			ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
			ValidationHelper.IsNotNull(query, nameof(query));

			// The null container tells the manager to resolve its default container before
			// dispatching to repositories.
			return manager.GetForecastsAsync(timeSeries, query, null, cancellationToken);
		}

		#endregion

		#region GetDataSamples

		/// <summary>
		/// Requests forecasts for the specified time series, according to the supplied <see cref="TimeSeriesForecastDataIntervalQuery"/>.
		/// </summary>
		/// <param name="manager">A data manager instance.</param>
		/// <param name="timeSeries">The time series to retrieve data samples for.</param>
		/// <param name="query">An object describing the period and other aspects of the query.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The time series data samples.</returns>
		public static Task<IReadOnlyList<TimeSeriesForecastDataSamples<TValue>>> GetDataSamplesAsync<TValue> (this ITimeSeriesForecastDataManager manager, IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, TimeSeriesForecastDataIntervalQuery query, CancellationToken cancellationToken = default)
		{
			ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
			// A list that contains a null series is rejected with ArgumentException before any
			// query is made. Without this, the manager would fail later while grouping the series.
			ContractReboot.Requires<ArgumentException>(ContractReboot.ForAll(timeSeries, ts => ts != null), null);
			ValidationHelper.IsNotNull(query, nameof(query));

			return manager.GetDataSamplesAsync(timeSeries, query, null, cancellationToken);
		}

		/// <summary>
		/// Requests forecasts for the specified time series, according to the supplied <see cref="TimeSeriesForecastDataIntervalQuery"/>.
		/// </summary>
		/// <param name="manager">A data manager instance.</param>
		/// <param name="timeSeries">The time series to retrieve data samples for.</param>
		/// <param name="query">An object describing the period and other aspects of the query.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The time series data samples.</returns>
		public static Task<ForecastDataSamples<TValue>> GetDataSamplesAsync<TValue> (this ITimeSeriesForecastDataManager manager, TimeSeriesBase<TValue> timeSeries, TimeSeriesForecastDataIntervalQuery query, CancellationToken cancellationToken = default)
		{
			ValidationHelper.IsNotNull(manager, nameof(manager));
			ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
			ValidationHelper.IsNotNull(query, nameof(query));

			// The null container selects the overload that takes a container. That overload wraps
			// the series in a one-element batch.
			return manager.GetDataSamplesAsync(timeSeries, query, null, cancellationToken);
		}

		/// <summary>
		/// Requests forecasts for the specified time series, according to the supplied <see cref="TimeSeriesForecastDataIntervalQuery"/>.
		/// </summary>
		/// <param name="manager">A data manager instance.</param>
		/// <param name="timeSeries">The time series to retrieve data samples for.</param>
		/// <param name="query">An object describing the period and other aspects of the query.</param>
		/// <param name="dataContainer">The data container, if specified forecasts are only retrieved from that container. Otherwise the system will retrieve and use a container implicitly.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The time series data samples.</returns>
		public static async Task<ForecastDataSamples<TValue>> GetDataSamplesAsync<TValue> (this ITimeSeriesForecastDataManager manager, TimeSeriesBase<TValue> timeSeries, TimeSeriesForecastDataIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
		{
			ValidationHelper.IsNotNull(manager, nameof(manager));
			ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
			ValidationHelper.IsNotNull(query, nameof(query));

			var timeSeriesDataSamples = await manager.GetDataSamplesAsync(new[] { timeSeries }, query, dataContainer, cancellationToken).ConfigureAwait(false);
			// A one-element batch, so the result sits at index 0. With
			// TimeSeriesForecastDataManager, a disabled series returns a null forecast instead of
			// querying any repository.
			return timeSeriesDataSamples[0].Forecast;
		}

		#endregion

		#region SaveDataSamples

		/// <summary>
		/// Saves data samples of the specified time series.
		/// </summary>
		/// <param name="manager">The target manager.</param>
		/// <param name="timeSeries">The time series the samples belong to.</param>
		/// <param name="dataSamples">The samples to save.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A collection of valued data samples, which reflect the state of the saved values.</returns>
		public static Task<IReadOnlyList<SavedDataSample<TValue>>> SaveDataSamplesAsync<TValue> (this ITimeSeriesForecastDataManager manager, TimeSeriesBase<TValue> timeSeries, ForecastDataSamples<TValue> dataSamples, CancellationToken cancellationToken = default)
		{
			ValidationHelper.IsNotNull(manager, nameof(manager));
			ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

			// The null container selects the overload that takes a container. The manager then
			// resolves it to its default container.
			return manager.SaveDataSamplesAsync(timeSeries, dataSamples, null, cancellationToken);
		}

		/// <summary>
		/// Saves data samples of the specified time series.
		/// </summary>
		/// <param name="manager">The target manager.</param>
		/// <param name="timeSeries">The time series the samples belong to.</param>
		/// <param name="dataSamples">The samples to save.</param>
		/// <param name="dataContainer">The data container where the samples will be stored.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A collection of valued data samples, which reflect the state of the saved values.</returns>
		public static async Task<IReadOnlyList<SavedDataSample<TValue>>> SaveDataSamplesAsync<TValue> (this ITimeSeriesForecastDataManager manager, TimeSeriesBase<TValue> timeSeries, ForecastDataSamples<TValue> dataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
		{
			ValidationHelper.IsNotNull(manager, nameof(manager));
			ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

			// Series and samples are wrapped into a one-element batch so the single-series save
			// goes through the same batched path as lists.
			var savedTimeSeries = await manager.SaveDataSamplesAsync(new[] { new TimeSeriesForecastDataSamples<TValue>(timeSeries, dataSamples) }, dataContainer, cancellationToken).ConfigureAwait(false);
			// The single series' result is at index 0. With TimeSeriesForecastDataManager, samples
			// with no entries are never sent to a repository and come back as an empty list.
			return savedTimeSeries.TimeSeries[0].DataSamples;
		}

		/// <summary>
		/// Saves data samples of the specified time series.
		/// </summary>
		/// <param name="manager">The target manager.</param>
		/// <param name="timeSeriesDataSamples">The samples sets to save per time series.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A collection of valued data samples per time seires, which reflect the state of the saved values.</returns>
		public static Task<SavedForecastDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue> (this ITimeSeriesForecastDataManager manager, IReadOnlyList<TimeSeriesForecastDataSamples<TValue>> timeSeriesDataSamples, CancellationToken cancellationToken = default)
		{
			ValidationHelper.IsNotNull(manager, nameof(manager));
			ValidationHelper.IsNotNull(timeSeriesDataSamples, nameof(timeSeriesDataSamples));

			// The null container tells the manager to resolve its default container before
			// grouping the entries by repository.
			return manager.SaveDataSamplesAsync(timeSeriesDataSamples, null, cancellationToken);
		}

		#endregion
	}
}
