/*
 * Dispatches forecast reads and saves for batches of time series to per-series repositories
 * obtained from the repository manager, caching each repository in a concurrent dictionary keyed
 * by time series. Each public method resolves the default data container when none is given. It
 * then groups the enabled or non-empty entries by repository, calls each repository once per
 * group, and writes every returned item back to its caller's original index. Skipped entries get
 * placeholder results, so the output keeps the input's length and order. Dispose empties the
 * cache, and CheckObjectState then reports the manager as disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.DataContainers;

namespace FendaVia.Em2s.TimeSeries.ForecastData
{
	/// <summary>
	/// A manager for time series forecasts.
	/// It acts as a dispatcher with the <see cref="ITimeSeriesForecastDataRepositoryManager"/>.
	/// It's responsible for retrieval and storage of forecasts for time series <see cref="TimeSeries{T}"/> of any data type,
	/// as well as for grouping of time series according to data type and data store and other optimizations.
	/// </summary>
	public sealed class TimeSeriesForecastDataManager : ITimeSeriesForecastDataManager, IDisposable
	{
		private readonly ITimeSeriesDataContainerManager containerManager;
		private readonly ITimeSeriesForecastDataRepositoryManager repositoryManager;

		/// <summary>
		/// Values are typed as object so that repositories for different TValue types can share one
		/// cache; Dispose sets this to null, and that null is the disposed marker.
		/// </summary>
		private ConcurrentDictionary<TimeSeriesBase, object> repositories;

		private static readonly Type genericTimeSeriesType = typeof(ITimeSeries<>);
		/// <summary>
		/// Maps a time series' runtime type to its TValue so that the interface scan in
		/// GetDataSampleType runs once per type.
		/// </summary>
		private static readonly ConcurrentDictionary<Type, Type> dataSamplesTypes = new ConcurrentDictionary<Type, Type>();
		/// <summary>
		/// Single picks the generic GetRepository overload out of the two private ones; being
		/// static, this reflection lookup happens once per process.
		/// </summary>
		private static readonly MethodInfo getRepositoryMethod = typeof(TimeSeriesForecastDataManager)
			.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
			.Single(method => (method.Name == nameof(GetRepository)) && method.IsGenericMethod);

		/// <summary>
		/// Initializes a new instance of the <see cref="TimeSeriesForecastDataManager"/> class.
		/// </summary>
		/// <param name="containerManager">An instance of a <see cref="ITimeSeriesDataContainerManager"/> to be used for connection management.</param>
		/// <param name="repositoryManager">An instance of a <see cref="ITimeSeriesForecastDataRepositoryManager"/> to be used for repository creation and management.</param>
		public TimeSeriesForecastDataManager (ITimeSeriesDataContainerManager containerManager, ITimeSeriesForecastDataRepositoryManager repositoryManager)
		{
			ValidationHelper.IsNotNull(containerManager, nameof(containerManager));
			ValidationHelper.IsNotNull(repositoryManager, nameof(repositoryManager));

			this.containerManager = containerManager;
			this.repositoryManager = repositoryManager;
			repositories = new ConcurrentDictionary<TimeSeriesBase, object>();
		}

		/// <inheritdoc/>
		public void Dispose ()
		{
			if (repositories != null)
			{
				repositories.Values.OfType<IDisposable>().Dispose();
				// Nulling after disposal makes CheckObjectState throw and stops a second Dispose
				// call from disposing the repositories again.
				repositories = null;
			}
		}

		#region GetDataSamplesAsync

		/// <inheritdoc/>
		public async Task<IReadOnlyList<TimeSeriesForecastDataSamples<TValue>>> GetDataSamplesAsync<TValue> (IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, TimeSeriesForecastDataIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
		{
			ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
			ValidationHelper.IsNotNull(query, nameof(query));

			CheckObjectState();

			if (dataContainer == null)
			{
				dataContainer = await containerManager.GetDefaultAsync(cancellationToken).ConfigureAwait(false);
			}

			var result = new TimeSeriesForecastDataSamples<TValue>[timeSeries.Count];

			// Pairs each series with its input index before filtering and grouping. For example,
			// with [A disabled, B, C] and B and C sharing a repository, one group {B@1, C@2} is
			// sent and its two results land in result[1] and result[2].
			var repoGroups = timeSeries.Select((ts, index) => new { TimeSeries = ts, Index = index })
				.Where(ts => !ts.TimeSeries.IsDisabled)
				.GroupBy(ts => GetRepository(ts.TimeSeries))
				.ToArray();
			foreach (var repoGroup in repoGroups)
			{
				var ts = repoGroup.ToArray();
				var tsfdsArray = await repoGroup.Key.GetDataSamplesAsync(dataContainer, ts.Select(g => g.TimeSeries).ToArray(), query, cancellationToken).ConfigureAwait(false);
				// Assumes the repository returns one item per series passed, in the same order as
				// the ts array.
				for (var i = 0; i < tsfdsArray.Count; i++)
				{
					result[ts[i].Index] = tsfdsArray[i];
				}
			}

			// Disabled series were never sent, so their slots are still null here; each gets a
			// placeholder with null samples.
			for (var i = 0; i < result.Length; i++)
			{
				if (timeSeries[i].IsDisabled)
				{
					result[i] = new TimeSeriesForecastDataSamples<TValue>(timeSeries[i], null);
				}
			}

			return result;
		}

		#endregion

		#region GetForecastsAsync

		/// <inheritdoc/>
		public async Task<IReadOnlyList<TimeSeriesForecasts>> GetForecastsAsync (IReadOnlyList<TimeSeriesBase> timeSeries, ForecastIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
		{
			ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
			ValidationHelper.IsNotNull(query, nameof(query));

			if (dataContainer == null)
			{
				dataContainer = await containerManager.GetDefaultAsync(cancellationToken).ConfigureAwait(false);
			}

			var result = new TimeSeriesForecasts[timeSeries.Count];

			// Same index-preserving grouping as in GetDataSamplesAsync; disabled slots are later
			// filled with an empty forecast array.
			var repoGroups = timeSeries.Select((ts, index) => new { TimeSeries = ts, Index = index })
				.Where(ts => !ts.TimeSeries.IsDisabled)
				.GroupBy(ts => GetRepository(ts.TimeSeries))
				.ToArray();
			foreach (var repoGroup in repoGroups)
			{
				var ts = repoGroup.ToArray();
				var tsfdsArray = await repoGroup.Key.GetForecastsAsync(dataContainer, ts.Select(g => g.TimeSeries).ToArray(), query, cancellationToken).ConfigureAwait(false);
				for (var i = 0; i < tsfdsArray.Count; i++)
				{
					result[ts[i].Index] = tsfdsArray[i];
				}
			}

			for (var i = 0; i < result.Length; i++)
			{
				if (timeSeries[i].IsDisabled)
				{
					result[i] = new TimeSeriesForecasts(timeSeries[i], Array.Empty<Forecast>());
				}
			}

			return result;
		}

		#endregion

		#region SaveDataSamplesAsync

		/// <inheritdoc/>
		public async Task<SavedForecastDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue> (IReadOnlyList<TimeSeriesForecastDataSamples<TValue>> timeSeriesForecastDataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
		{
			ValidationHelper.IsNotNull(timeSeriesForecastDataSamples, nameof(timeSeriesForecastDataSamples));

			CheckObjectState();

			if (dataContainer == null)
			{
				dataContainer = await containerManager.GetDefaultAsync(cancellationToken).ConfigureAwait(false);
			}

			var result = new SavedTimeSeriesForecastDataSamples<TValue>[timeSeriesForecastDataSamples.Count];

			var repoGroups = timeSeriesForecastDataSamples
				.Select((tsds, index) => new { TimeSeries = tsds, Index = index })
				.Where(tsfds => tsfds.TimeSeries.Forecast.DataSamples.Count > 0)
				.GroupBy(tsfds => GetRepository((TimeSeriesBase<TValue>)tsfds.TimeSeries.TimeSeries))
				.ToArray();
			foreach (var repoGroup in repoGroups)
			{
				var ts = repoGroup.ToArray();
				// repoGroup enumerates in the same order as ts, so saved item i maps back to
				// ts[i].Index.
				var tsfdsArray = await repoGroup.Key.SaveDataSamplesAsync(dataContainer, repoGroup.Select(g => g.TimeSeries).ToArray(), cancellationToken).ConfigureAwait(false);
				for (var i = 0; i < tsfdsArray.TimeSeries.Count; i++)
				{
					result[ts[i].Index] = tsfdsArray.TimeSeries[i];
				}
			}

			for (var i = 0; i < result.Length; i++)
			{
				if (timeSeriesForecastDataSamples[i].Forecast.DataSamples.Count == 0)
				{
					result[i] = new SavedTimeSeriesForecastDataSamples<TValue>(
						timeSeriesForecastDataSamples[i].TimeSeries,
						timeSeriesForecastDataSamples[i].Forecast.Forecast,
						Array.Empty<SavedDataSample<TValue>>());
				}
			}

			return new SavedForecastDataSamplesResult<TValue>(result);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Checking GetGenericArguments first keeps GetGenericTypeDefinition from throwing on
		/// non-generic interfaces. Single throws if the type implements no closed
		/// ITimeSeries&lt;&gt; or more than one.
		/// </summary>
		private static Type GetDataSampleType (Type timeSeriesType)
		{
			// Get TValue of ITimeSeries<TValue>
			return timeSeriesType.GetInterfaces()
				.Single(i => i.GetGenericArguments().Any() && i.GetGenericTypeDefinition() == genericTimeSeriesType)
				.GetGenericArguments()[0];
		}

		private ITimeSeriesForecastDataRepository<TValue> GetRepository<TValue> (TimeSeriesBase<TValue> timeSeries)
		{
			// Both overloads share one dictionary keyed by the series, so a repository cached
			// through either path is reused. Under contention the factory may run more than once,
			// but only one value is stored.
			return (ITimeSeriesForecastDataRepository<TValue>)repositories.GetOrAdd(timeSeries, ts => repositoryManager.GetRepository((TimeSeriesBase<TValue>)ts));
		}

		private ITimeSeriesForecastDataRepository GetRepository (TimeSeriesBase timeSeries)
		{
			return (ITimeSeriesForecastDataRepository)repositories.GetOrAdd(timeSeries, ts => GetRepositoryViaReflection(ts));
		}

		private object GetRepositoryViaReflection (ITimeSeries timeSeries)
		{
			// The invoked generic overload also adds under the same key; the outer GetOrAdd then
			// returns whichever value the dictionary holds.
			var dataSampleType = dataSamplesTypes.GetOrAdd(timeSeries.GetType(), GetDataSampleType);

			// Get the generic method and invoke it.
			return getRepositoryMethod.MakeGenericMethod(dataSampleType)
				.Invoke(this, new[] { timeSeries });
		}

		/// <summary>
		/// Throws ObjectDisposedException once Dispose has cleared the repository cache.
		/// </summary>
		private void CheckObjectState ()
		{
			if (repositories == null)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
		}

		#endregion
	}
}
