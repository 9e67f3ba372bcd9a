/*
 * Keeps an in-memory window of recent samples for each time series in each data container, in
 * front of an inner ITimeSeriesRepository, and answers reads from it where it can. The window runs
 * back maxCacheDuration from the newest cached sample, plus boundary samples just older than that.
 * Reads take a TimeSeriesCache reader lock and go to the inner repository only for the part of an
 * interval before the window, or for instant queries the cache cannot satisfy. Saves and deletes
 * take the writer lock, write through to the inner repository, patch the cache, and reload it from
 * the inner repository if the inner call throws. After each successful save or delete batch, a
 * background task trims samples that have fallen out of the window.
 */
namespace FendaVia.Em2s.TimeSeries
{
	using Execution;
	using Diagnostics;
	using Collections;
	using DataContainers;
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using Nito.AsyncEx;
	using System.Diagnostics.CodeAnalysis;

	/// <summary>
	/// Provides a caching (and non-persistent) repository for the time series.
	/// </summary>
	/// <typeparam name="TValue">The type of the time series values.</typeparam>
	/// <remarks>
	/// <para>This class has an internal synchronization mechanism; therefore it is thread-safe.</para>
	/// </remarks>
	public sealed class CachingTimeSeriesRepository<TValue> : ITimeSeriesRepository<TValue>
	{
		#region Readonly & Static Fields

		/// <summary>
		/// Static descriptions shared by all instances; the counter built from this one is raised
		/// by TimeSeriesCache.Add and lowered by Remove, ClearAsync and Dispose, so it tracks
		/// samples held in memory.
		/// </summary>
		private static readonly PerformanceCounterDescription cachedDataSamplesCountCounterDescription =
			new PerformanceCounterDescription(
				TimeSeriesResources.TimeSeriesPerformanceCounterCategoryName,
				TimeSeriesResources.CachedDataSamplesPerformanceCounterName,
				TimeSeriesResources.CachedDataSamplesPerformanceCounterHelp,
				System.Diagnostics.PerformanceCounterType.NumberOfItems32);

		/// <summary>
		/// Counts queries forwarded to the inner repository; the increments sit in finally blocks,
		/// so failed inner calls are counted too.
		/// </summary>
		private static readonly PerformanceCounterDescription nonCachedQueriesCounterDescription =
			new PerformanceCounterDescription(
				TimeSeriesResources.TimeSeriesPerformanceCounterCategoryName,
				TimeSeriesResources.NonCachedQueriesPerformanceCounterName,
				TimeSeriesResources.NonCachedQueriesPerformanceCounterHelp,
				System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond32);

		/// <summary>
		/// Shared empty result returned by instant queries when the cache holds nothing, so no
		/// array is allocated per call.
		/// </summary>
		private static readonly DataSample<TValue>[] NoDataSamples = new DataSample<TValue>[0];

		/// <summary>
		/// Width of the window, read from configuration once in the constructor; with one hour and
		/// a newest sample at 12:00, samples from 11:00 on are in the window.
		/// </summary>
		private readonly TimeSpan maxCacheDuration;

		/// <summary>
		/// Guards cleaningInProgress and the wait on the previous trim task in
		/// ClearObsoleteDataSamples.
		/// </summary>
		private readonly object cleaningInProgressLock;

		#endregion

		#region Instance Fields

		/// <summary>
		/// Keyed by data container Id; Dispose sets it to null, and CheckObjectState treats null as
		/// the disposed state.
		/// </summary>
		private ConcurrentDictionary<int, DataContainerDataSamplesCache> dataContainersCache;
		/// <summary>
		/// True while a background trim runs; ClearObsoleteDataSamples returns early instead of
		/// starting a second trim.
		/// </summary>
		private bool cleaningInProgress;
		private ITimeSeriesRepository<TValue> innerRepository;

		private IPerformanceCounter cachedDataSamplesCountCounter;

		private IPerformanceCounter nonCachedQueriesCounter;

		/// <summary>
		/// The most recent background trim; Dispose waits for it before releasing caches, and the
		/// next trim waits for it before replacing it.
		/// </summary>
		private Task clearObsoleteDataSamplesTask;

		#endregion

		#region Constructors/Destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="CachingTimeSeriesRepository&lt;TValue&gt;"/> class.
		/// </summary>
		/// <param name="application">The execution application.</param>
		/// <param name="innerRepository">The inner repository.</param>
		/// <exception cref="ArgumentNullException"><paramref name="application"/> or <paramref name="innerRepository"/> is <see langword="null"/>.</exception>
		public CachingTimeSeriesRepository(IExecutionApplication application, ITimeSeriesRepository<TValue> innerRepository)
		{
			ValidationHelper.IsNotNull(application, nameof(application));
			ValidationHelper.IsNotNull(innerRepository, nameof(innerRepository));

			this.innerRepository = innerRepository;

			cleaningInProgressLock = new object();

			dataContainersCache = new ConcurrentDictionary<int, DataContainerDataSamplesCache>();

			// Configuration is read once here, so later changes to the cache duration do not
			// affect an existing instance.
			TimeSeriesSection configuration = TimeSeriesSection.GetSection();
			maxCacheDuration = configuration.CachingTimeSeriesRepository.DataSamplesCacheDuration;

			// Both counters are created per instance for the application's site, while their
			// descriptions are static.
			cachedDataSamplesCountCounter = PerformanceCounterHelper.Create(application, cachedDataSamplesCountCounterDescription, application.Site);
			nonCachedQueriesCounter = PerformanceCounterHelper.Create(application, nonCachedQueriesCounterDescription, application.Site);
		}

		#endregion

		#region Instance Properties

		/// <summary>
		/// Exposes the static counter descriptions to other code in the assembly.
		/// </summary>
		internal static PerformanceCounterDescription CachedDataSamplesCountCounterDescription { get { return cachedDataSamplesCountCounterDescription; } }
		internal static PerformanceCounterDescription NonCachedQueriesCounter { get { return nonCachedQueriesCounterDescription; } }

		#endregion

		#region ITimeSeriesRepository<TValue> Members

		/// <summary>
		/// Asynchronously gets the time series data samples within the specified time interval.
		/// </summary>
		/// <param name="dataContainer">The time series data container.</param>
		/// <param name="timeSeries">The time series for which the data samples are to be retrieved.</param>
		/// <param name="query">The query that defines the time interval for which data samples are to be retrieved.</param>
		/// <param name="cancellationToken">The <see cref="CancellationToken"/> that represents the cancellation request, if any.</param>
		/// <returns>The time series data samples.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="dataContainer"/>, <paramref name="timeSeries"/> or <paramref name="query"/> is null.</exception>
		public async Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync(TimeSeriesDataContainer dataContainer, IReadOnlyList<ITimeSeries<TValue>> timeSeries, IntervalTimeSeriesQuery query, CancellationToken cancellationToken = default)
		{
			ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
			ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
			ValidationHelper.IsNotNull(query, nameof(query));

			// Throws ObjectDisposedException once Dispose has run.
			CheckObjectState();

			// The series are handled one after another; each call takes and releases its own cache
			// lock before the next, and results keep the input order.
			var timeSeriesList = timeSeries.ToArray();
			var results = new TimeSeriesDataSamples<TValue>[timeSeriesList.Length];

			for (int i = 0; i < timeSeriesList.Length; i++)
				results[i] = await GetDataSamplesAsync(dataContainer, timeSeriesList[i], query, cancellationToken).ConfigureAwait(false);

			return results;
		}

		/// <summary>
		/// Asynchronously gets the time series data samples before (or after) the given instant.
		/// </summary>
		/// <param name="dataContainer">The time series data container.</param>
		/// <param name="timeSeries">The time series for which the data samples are to be retrieved.</param>
		/// <param name="query">The query that defines the instant before or after which data samples are to be retrieved.</param>
		/// <param name="cancellationToken">The <see cref="CancellationToken"/> that represents the cancellation request, if any.</param>
		/// <returns>
		/// The time series data samples.
		/// </returns>
		/// <exception cref="ArgumentNullException"><paramref name="dataContainer"/>, <paramref name="timeSeries"/> or <paramref name="query"/> is null.</exception>
		public async Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync(TimeSeriesDataContainer dataContainer, IReadOnlyList<ITimeSeries<TValue>> timeSeries, InstantTimeSeriesQuery query, CancellationToken cancellationToken = default)
		{
			// Same shape as the interval overload, but each series goes through GetDataSamples,
			// which may forward the whole instant query to the inner repository.
			ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
			ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
			ValidationHelper.IsNotNull(query, nameof(query));

			CheckObjectState();

			var timeSeriesList = timeSeries.ToArray();
			var results = new TimeSeriesDataSamples<TValue>[timeSeriesList.Length];

			for (int i = 0; i < timeSeriesList.Length; i++)
				results[i] = await GetDataSamples(dataContainer, timeSeriesList[i], query, cancellationToken).ConfigureAwait(false);

			return results;
		}

		/// <summary>
		/// Asynchronously saves the given time series data samples.
		/// </summary>
		/// <param name="dataContainer">The time series data container.</param>
		/// <param name="timeSeriesDataSamples">The time series data samples to be saved.</param>
		/// <param name="cancellationToken">The <see cref="CancellationToken"/> that represents the cancellation request, if any.</param>
		/// <returns>The result of the operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="dataContainer"/> or <paramref name="timeSeriesDataSamples"/> is <see langword="null"/>.</exception>
		/// <exception cref="ObjectDisposedException">The current object has been disposed.</exception>
		public async Task<SavedDataSamplesResult<TValue>> SaveDataSamplesAsync(TimeSeriesDataContainer dataContainer, IReadOnlyList<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples, CancellationToken cancellationToken = default)
		{
			ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
			ValidationHelper.IsNotNull(timeSeriesDataSamples, nameof(timeSeriesDataSamples));

			CheckObjectState();

			// Each series is saved under its own writer lock with its own inner call, so a failure
			// on a later series leaves earlier ones already persisted and cached.
			var timeSeriesFinalDataSamples = new List<SavedTimeSeriesDataSamples<TValue>>(timeSeriesDataSamples.Count);
			foreach (var timeSeriesDataSample in timeSeriesDataSamples)
			{
				var savedTimeSeriesDataSamples = await SaveDataSamplesAsync(dataContainer, timeSeriesDataSample, cancellationToken).ConfigureAwait(false);
				timeSeriesFinalDataSamples.Add(savedTimeSeriesDataSamples);
			}

			// Runs only after every series saved without throwing; the trim is started in the
			// background and not awaited.
			ClearObsoleteDataSamples();

			return new SavedDataSamplesResult<TValue>(timeSeriesFinalDataSamples);
		}

		/// <summary>
		/// Asynchronously deletes the the specified time series data samples.
		/// </summary>
		/// <param name="dataContainer">The time series data container.</param>
		/// <param name="criteria">The specification of data samples to be deleted.</param>
		/// <param name="options">The deletion options.</param>
		/// <param name="cancellationToken">The <see cref="CancellationToken"/> that represents the cancellation request, if any.</param>
		/// <returns>The result of the operation.</returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="dataContainer"/>, <paramref name="criteria"/> or <paramref name="options"/> is <see langword="null"/>.
		/// </exception>
		/// <exception cref="ObjectDisposedException">The current object has been disposed.</exception>
		public async Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(TimeSeriesDataContainer dataContainer, TimeSeriesDataSamplesDeletionCriteria criteria, TimeSeriesDataSamplesDeletionOptions options, CancellationToken cancellationToken = default)
		{
			ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
			ValidationHelper.IsNotNull(criteria, nameof(criteria));
			ValidationHelper.IsNotNull(options, nameof(options));

			CheckObjectState();

			// As with saves, each series' criteria is deleted separately under that series' writer
			// lock, in the order given.
			var deletedTimeSeriesDataSamplesResults = new List<DeletedTimeSeriesDataSamplesResult>(criteria.TimeSeries.Count);
			foreach (var timeSeriesCriteria in criteria.TimeSeries)
			{
				var deletionResult = await DeleteDataSamplesAsync(dataContainer, timeSeriesCriteria, options, cancellationToken).ConfigureAwait(false);
				deletedTimeSeriesDataSamplesResults.Add(deletionResult);
			}

			// Trims the window only after all deletions succeeded; an exception above skips this
			// call.
			ClearObsoleteDataSamples();

			return new DeletedDataSamplesResult(deletedTimeSeriesDataSamplesResults);
		}

		/// <summary>
		/// Asynchronously deletes the specified time series data sample status records.
		/// </summary>
		/// <param name="dataContainer">The time series data container.</param>
		/// <param name="criteria">The specification of data sample status records to be deleted.</param>
		/// <param name="options">The deletion options.</param>
		/// <param name="cancellationToken">The <see cref="CancellationToken"/> that represents the cancellation request, if any.</param>
		/// <returns>The result of the operation.</returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="dataContainer"/>, <paramref name="criteria"/> or <paramref name="options"/> is <see langword="null"/>.
		/// </exception>
		/// <exception cref="ObjectDisposedException">The current object has been disposed.</exception>
		public Task DeleteDataSamplesStatusRecordsAsync(TimeSeriesDataContainer dataContainer, TimeSeriesDataSamplesStatusRecordsDeletionCriteria criteria, TimeSeriesDataSamplesStatusRecordsDeletionOptions options, CancellationToken cancellationToken = default)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Asynchronously saves the properties of the specified time series.
		/// </summary>
		/// <param name="dataContainer">The time series data container.</param>
		/// <param name="timeSeries">The time series.</param>
		/// <param name="properties">The time series properties to be saved.</param>
		/// <param name="cancellationToken">The <see cref="CancellationToken"/> that represents the cancellation request, if any.</param>
		/// <returns>The <see cref="Task"/> object that represents the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="dataContainer"/>, <paramref name="timeSeries"/> or <paramref name="properties"/> is <see langword="null"/>.
		/// </exception>
		/// <exception cref="ObjectDisposedException">The current object has been disposed.</exception>
		public Task SavePropertiesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries<TValue> timeSeries, ITimeSeriesPersistableProperties properties, CancellationToken cancellationToken = default)
		{
			ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
			ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
			ValidationHelper.IsNotNull(properties, nameof(properties));

			// Properties pass straight through; the cache is not consulted or changed.
			return innerRepository.SavePropertiesAsync(dataContainer, timeSeries, properties, cancellationToken);
		}

		/// <summary>
		/// Asynchronously gets the properties of the specified time series.
		/// </summary>
		/// <param name="dataContainer">The time series data container.</param>
		/// <param name="timeSeries">The time series.</param>
		/// <param name="cancellationToken">The <see cref="CancellationToken"/> that represents the cancellation request, if any.</param>
		/// <returns>The time series properties.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="dataContainer"/> or <paramref name="timeSeries"/> is <see langword="null"/>.</exception>
		/// <exception cref="ObjectDisposedException">The current object has been disposed.</exception>
		public Task<ITimeSeriesProperties> GetPropertiesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries<TValue> timeSeries, CancellationToken cancellationToken = default)
		{
			ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
			ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

			// Also used by TimeSeriesCache.InitializeAsync to learn the newest stored sample time,
			// which anchors the reloaded window.
			return innerRepository.GetPropertiesAsync(dataContainer, timeSeries, cancellationToken);
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Each field is checked for null before release and then cleared, so a second call does
		/// nothing.
		/// </summary>
		public void Dispose()
		{
			if (dataContainersCache != null)
			{
				// Waiting first keeps the background trim from working on caches that are being
				// released; Task.Wait rethrows a trim failure as AggregateException.
				if (clearObsoleteDataSamplesTask is not null)
				{
					clearObsoleteDataSamplesTask.Wait();
					clearObsoleteDataSamplesTask.Dispose();
				}

				// Runs before the counters are released because TimeSeriesCache.Dispose lowers the
				// cached-sample counter.
				dataContainersCache.Values.Dispose();
				dataContainersCache = null;
			}

			if (innerRepository != null)
			{
				// The inner repository is released here only when it implements IDisposable.
				if (innerRepository is IDisposable disposable)
					disposable.Dispose();
				innerRepository = null;
			}

			if (nonCachedQueriesCounter != null)
			{
				nonCachedQueriesCounter.Dispose();
				nonCachedQueriesCounter = null;
			}

			if (cachedDataSamplesCountCounter != null)
			{
				cachedDataSamplesCountCounter.Dispose();
				cachedDataSamplesCountCounter = null;
			}
		}

		#endregion

		#region Instance Methods

		/// <summary>
		/// Returns the part of an interval query that lies before the cache's coverage, or null
		/// when the cache answers it alone. The cache is treated as complete from the earlier of
		/// its first sample and ValidCacheStartTime. With a one-hour window, newest 12:00 and first
		/// cached 10:40, coverage starts at 10:40: a query for 10:00–11:30 yields 10:00–10:39:59, a
		/// query for 9:00–10:30 is returned whole, and 10:50–11:30 yields null.
		/// </summary>
		private static IntervalTimeSeriesQuery GetIntervalQueryForNonCachedDataSamples(TimeSeriesCache cache, IntervalTimeSeriesQuery query)
		{
			// An empty cache asks for nothing from the inner repository.
			if (cache.Count == 0)
				return null;

			var cacheStart = ComparisonHelper.Min(cache.FirstTime!.Value, cache.ValidCacheStartTime);
			if (query.StartTime < cacheStart)
			{
				if (query.EndTime < cacheStart)
					return query;

				// Times carry whole seconds only, so ending one second before coverage starts
				// keeps the fetched part from overlapping the first cached sample.
				return new IntervalTimeSeriesQuery(query.StartTime, cacheStart.AddSeconds(-1));
			}

			return null;
		}

		/// <summary>
		/// Chooses the starting enumeration for a query: from the start time for intervals, or from
		/// the instant in the query's direction. Any query that is not an interval is cast to
		/// InstantTimeSeriesQuery.
		/// </summary>
		private static IEnumerable<DataSample<TValue>> PrepareDataSamplesEnumerationForSearch(ITimeValuesCollection<DataSample<TValue>> dataSamples, TimeSeriesQueryBase query)
		{
			IEnumerable<DataSample<TValue>> enumeration;
			if (query is IntervalTimeSeriesQuery intervalQuery)
				enumeration = dataSamples.GetValuesAfter(intervalQuery.StartTime);
			else
			{
				var instantQuery = (InstantTimeSeriesQuery)query;
				if (instantQuery.AfterTime)
					enumeration = dataSamples.GetValuesAfter(instantQuery.Time);
				else
					enumeration = dataSamples.GetValuesBefore(instantQuery.Time);
			}
			return enumeration;
		}

		/// <summary>
		/// Deletes one series' samples under the writer lock, so no read sees the cache while the
		/// store and cache disagree.
		/// </summary>
		private async Task<DeletedTimeSeriesDataSamplesResult> DeleteDataSamplesAsync(TimeSeriesDataContainer dataContainer, TimeSeriesDataSamplesDeletion timeSeriesCriteria, TimeSeriesDataSamplesDeletionOptions options, CancellationToken cancellationToken)
		{
			var cache = await GetTimeSeriesCacheAsync(dataContainer, (TimeSeriesBase<TValue>)timeSeriesCriteria.TimeSeries).ConfigureAwait(false);

			using (await cache.WriterLockAsync(cancellationToken))
			{
				// The inner repository takes batch criteria, so the single series is wrapped in a
				// criteria of its own; its result is the first and only entry returned below.
				var criteria = new TimeSeriesDataSamplesDeletionCriteria();
				criteria.TimeSeries.Add(timeSeriesCriteria);

				DeletedDataSamplesResult deleteResult;

				try
				{
					deleteResult = await innerRepository.DeleteDataSamplesAsync(dataContainer, criteria, options, cancellationToken).ConfigureAwait(false);
				}
				catch
				{
					// On failure the cache is reloaded from the inner repository, which holds the
					// writer lock, so it matches whatever the store now contains before the
					// exception propagates.
					await cache.InitializeAsync().ConfigureAwait(false);

					throw;
				}

				// Clears the same interval from the cache; ClearAsync reloads the cache itself if
				// the newest cached samples were among those removed.
				await cache.ClearAsync(timeSeriesCriteria.Criteria.IntervalTime.Start, timeSeriesCriteria.Criteria.IntervalTime.End).ConfigureAwait(false);

				return deleteResult.TimeSeries[0];
			}
		}

		/// <summary>
		/// Writes one series through the cache. Every incoming sample is forwarded to the inner
		/// repository, but the cache takes only some of them: replacements of cached times, samples
		/// inside the window, and samples at or after the newest cached sample below the window,
		/// which become the new boundary. With window start 11:00 and boundary 10:40, saving 10:50
		/// caches it as the boundary, while a later save of 10:30 goes only to the store.
		/// </summary>
		private async Task<SavedTimeSeriesDataSamples<TValue>> SaveDataSamplesAsync(TimeSeriesDataContainer dataContainer, TimeSeriesDataSamples<TValue> timeSeriesDataSamples, CancellationToken cancellationToken)
		{
			var dataSamplesToPersist = new List<DataSample<TValue>>();
			var cache = await GetTimeSeriesCacheAsync(dataContainer, timeSeriesDataSamples.TimeSeries).ConfigureAwait(false);

			using (await cache.WriterLockAsync(cancellationToken))
			{
				// Tracks the newest cached time below the window start, or null when none is
				// cached.
				var newestCachedTimeBeforeLimitTime = cache.GetTimeBefore(cache.ValidCacheStartTime);

				foreach (DataSample<TValue> dataSample in timeSeriesDataSamples.DataSamples)
				{
					// SingleOrDefault throws if more than one cached sample shares this time, so
					// the cache is expected to hold at most one sample per second.
					if (cache.GetValues(dataSample.Time).SingleOrDefault() != null)
					{
						cache.Remove(dataSample);
						cache.Add(dataSample);
						dataSamplesToPersist.Add(dataSample);
					}
					else
					{
						dataSamplesToPersist.Add(dataSample);
						if (cache.ValidCacheStartTime <= dataSample.Time)
						{
							cache.Add(dataSample);
							// Adding a sample newer than the current last moves
							// ValidCacheStartTime forward, so the boundary is looked up again;
							// with one hour, adding 12:30 after 12:00 moves the start from 11:00
							// to 11:30.
							newestCachedTimeBeforeLimitTime = cache.GetTimeBefore(cache.ValidCacheStartTime);
						}
						else if (newestCachedTimeBeforeLimitTime == null)
						{
							cache.Add(dataSample);
							newestCachedTimeBeforeLimitTime = dataSample.Time;
						}
						else if (newestCachedTimeBeforeLimitTime <= dataSample.Time)
						{
							cache.Add(dataSample);
							newestCachedTimeBeforeLimitTime = dataSample.Time;
						}
					}
				}

				// The rebuilt batch carries the samples collected above, in their input order.
				timeSeriesDataSamples = new TimeSeriesDataSamples<TValue>(timeSeriesDataSamples.TimeSeries, dataSamplesToPersist);
				SavedTimeSeriesDataSamples<TValue> saved;
				try
				{
					// One series is sent, so exactly one saved result is expected; Single throws
					// otherwise.
					saved = (await innerRepository.SaveDataSamplesAsync(dataContainer, new TimeSeriesDataSamples<TValue>[] { timeSeriesDataSamples }, cancellationToken).ConfigureAwait(false)).TimeSeries.Single();
				}
				catch
				{
					// The cache was already changed before the store call, so on failure it is
					// reloaded from the inner repository to drop those changes.
					await cache.InitializeAsync().ConfigureAwait(false);

					throw;
				}

				// The cache keeps each sample as the store saved it, not as it was requested.
				foreach (SavedDataSample<TValue> savedDataSample in saved.DataSamples)
				{
					// Only times the cache still holds are refreshed; a sample the cache skipped
					// above is not added here.
					if (cache.GetValues(savedDataSample.Final.Time).Any())
					{
						cache.Remove(savedDataSample.Final);
						cache.Add(savedDataSample.Final);
					}
				}

				return saved;
			}
		}

		/// <summary>
		/// Answers an interval query under the reader lock, fetching only the part before the
		/// cache's coverage from the inner repository.
		/// </summary>
		private async Task<TimeSeriesDataSamples<TValue>> GetDataSamplesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries<TValue> timeSeries, IntervalTimeSeriesQuery query, CancellationToken cancellationToken)
		{
			var cache = await GetTimeSeriesCacheAsync(dataContainer, timeSeries).ConfigureAwait(false);

			using (await cache.ReaderLockAsync(cancellationToken))
			{
				IntervalTimeSeriesQuery cacheMissQueryInterval =
					CachingTimeSeriesRepository<TValue>.GetIntervalQueryForNonCachedDataSamples(cache, query);

				ITimeValuesCollection<DataSample<TValue>> searchedDataSamples;
				if (cacheMissQueryInterval != null)
				{
					IReadOnlyList<DataSample<TValue>> dataSamplesNotStoredInThisCache;
					try
					{
						dataSamplesNotStoredInThisCache =
							(await innerRepository.GetDataSamplesAsync(dataContainer, new ITimeSeries<TValue>[] { timeSeries }, cacheMissQueryInterval, cancellationToken).ConfigureAwait(false))[0].DataSamples;
					}
					finally
					{
						// Counted in finally, so the counter also moves when the inner call
						// throws.
						nonCachedQueriesCounter.Increment();
					}

					var cacheMissCache = new TimeValuesCollection<DataSample<TValue>>();
					foreach (var i in dataSamplesNotStoredInThisCache)
						cacheMissCache.Add(i.Time, i);

					// The fetched samples lie before coverage and go first, so the composite
					// enumerates in time order across both collections.
					searchedDataSamples = new CompositeTimeDataSamplesCollection(cacheMissCache, cache);
				}
				else
					searchedDataSamples = cache;

				IEnumerable<DataSample<TValue>> dataSamples = PrepareDataSamplesEnumerationForSearch(searchedDataSamples, query);
				// SkipWhile and TakeWhile depend on the ascending order from GetValuesAfter: they
				// drop anything before the start and stop at the first sample past the end.
				dataSamples = dataSamples.SkipWhile(ds => ds.Time < query.StartTime).TakeWhile(ds => ds.Time <= query.EndTime);
				dataSamples = TimeSeriesDataSampleHelper.FilterDataSamples(dataSamples, query);

				return new TimeSeriesDataSamples<TValue>(timeSeries, dataSamples);
			}
		}

		/// <summary>
		/// Tries the cache under the reader lock and otherwise sends the whole instant query to the
		/// inner repository after the lock is released.
		/// </summary>
		private async Task<TimeSeriesDataSamples<TValue>> GetDataSamples(TimeSeriesDataContainer dataContainer, ITimeSeries<TValue> timeSeries, InstantTimeSeriesQuery query, CancellationToken cancellationToken)
		{
			var cache = await GetTimeSeriesCacheAsync(dataContainer, timeSeries).ConfigureAwait(false);

			using (await cache.ReaderLockAsync(cancellationToken))
			{
				// With nothing cached the result is empty and the inner repository is not asked.
				if (cache.FirstTime == null)
					return new TimeSeriesDataSamples<TValue>(timeSeries, NoDataSamples);

				IEnumerable<DataSample<TValue>> dataSamples;

				// An instant before the first cached sample skips the cache and falls through to
				// the inner query below.
				if (query.Time >= cache.FirstTime)
				{
					dataSamples = PrepareDataSamplesEnumerationForSearch(cache, query);
					dataSamples = TimeSeriesDataSampleHelper.FilterDataSamples(dataSamples, query);

					if (query.AfterTime)
					{
						dataSamples = dataSamples.SkipWhile(ds => ds.Time < query.Time);
						dataSamples = dataSamples.TakeWhile(ds => ds.Time >= query.Time);
					}
					else
					{
						dataSamples = dataSamples.SkipWhile(ds => ds.Time > query.Time);
						dataSamples = dataSamples.TakeWhile(ds => ds.Time <= query.Time);
					}

					// Takes up to the requested count; for example, three samples before 11:05
					// when only 10:40 and 11:00 are cached gives two, and a before query then goes
					// to the inner repository.
					var result = dataSamples.Take(query.DataSampleCount).ToList();

					if (result.Count == query.DataSampleCount)
						return new TimeSeriesDataSamples<TValue>(timeSeries, result);

					// The cache holds every sample after its first one, so the inner store has no
					// more after the requested time either.
					if (query.AfterTime)
						return new TimeSeriesDataSamples<TValue>(timeSeries, result);
				}
			}

			// Reached when the cache cannot supply enough samples looking backward or the instant
			// precedes the cache; the inner result replaces any partial cache result.
			try
			{
				return (await innerRepository.GetDataSamplesAsync(dataContainer, new ITimeSeries<TValue>[] { timeSeries }, query, cancellationToken).ConfigureAwait(false))[0];
			}
			finally
			{
				nonCachedQueriesCounter.Increment();
			}
		}

		/// <summary>
		/// Starts a background trim unless one is already running; the previous task is waited for
		/// and disposed under the lock before the flag is set again.
		/// </summary>
		private void ClearObsoleteDataSamples()
		{
			lock (cleaningInProgressLock)
			{
				if (cleaningInProgress)
					return;

				if (clearObsoleteDataSamplesTask is not null)
				{
					// The flag is reset in the running task's finally, so the previous task has
					// finished or is about to; Wait rethrows its failure as AggregateException
					// into the save or delete that called this.
					clearObsoleteDataSamplesTask.Wait();
					clearObsoleteDataSamplesTask.Dispose();
				}

				cleaningInProgress = true;
			}

			clearObsoleteDataSamplesTask = Task.Factory.StartNew(ClearObsoleteDataSamplesTask);
		}

		/// <summary>
		/// Runs on a thread-pool thread: it copies the container caches under a lock, trims them
		/// all concurrently and blocks until done.
		/// </summary>
		private void ClearObsoleteDataSamplesTask()
		{
			try
			{
				DataContainerDataSamplesCache[] dataContainerCaches;
				lock (dataContainersCache)
					dataContainerCaches = dataContainersCache.Values.ToArray();

				Task.WhenAll(dataContainerCaches.Select(dataContainerCache => dataContainerCache.ClearObsoleteDataSamplesAsync())).GetAwaiter().GetResult();
			}
			finally
			{
				// Reset in finally, so a failed trim does not stop later saves and deletes from
				// starting new ones.
				lock (cleaningInProgressLock)
				{
					cleaningInProgress = false;
				}
			}
		}

		/// <summary>
		/// Creates a container's cache on first use of its Id; the per-series lookup that follows
		/// also loads that series on first use.
		/// </summary>
		private Task<TimeSeriesCache> GetTimeSeriesCacheAsync(TimeSeriesDataContainer dataContainer, ITimeSeries<TValue> timeSeries)
		{
			return dataContainersCache.GetOrAdd(dataContainer.Id, (_) => new DataContainerDataSamplesCache(this, dataContainer)).GetTimeSeriesCacheAsync(timeSeries);
		}

		/// <summary>
		/// Tells nullable analysis that dataContainersCache is not null after a normal return.
		/// </summary>
		[MemberNotNull(nameof(dataContainersCache))]
		private void CheckObjectState()
		{
			if (dataContainersCache == null)
				throw new ObjectDisposedException(GetType().FullName);
		}

		#endregion

		#region Nested Type: DataContainerDataSamplesCache

		/// <summary>
		/// Holds one TimeSeriesCache per time series of a single data container, keyed by the
		/// series object.
		/// </summary>
		private sealed class DataContainerDataSamplesCache : IDisposable
		{
			#region Instance Fields

			private readonly TimeSeriesDataContainer dataContainer;
			private readonly ConcurrentDictionary<ITimeSeries<TValue>, TimeSeriesCache> timeSeriesCaches;
			private readonly CachingTimeSeriesRepository<TValue> repository;

			#endregion

			#region Constructors/Destructors

			public DataContainerDataSamplesCache(CachingTimeSeriesRepository<TValue> repository, TimeSeriesDataContainer dataContainer)
			{
				ValidationHelper.IsNotNull(repository, nameof(repository));
				ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));

				this.repository = repository;
				this.dataContainer = dataContainer;

				timeSeriesCaches = new ConcurrentDictionary<ITimeSeries<TValue>, TimeSeriesCache>();
			}

			#endregion

			#region IDisposable Members

			/// <summary>
			/// Releases every series cache of this container; each one lowers the cached-sample
			/// counter by its count.
			/// </summary>
			public void Dispose()
			{
				if (timeSeriesCaches != null)
					timeSeriesCaches.Values.Dispose();
			}

			#endregion

			#region Instance Methods

			/// <summary>
			/// Returns the series cache, loading it once with double-checked locking on Sync:
			/// concurrent first callers wait, one loads, and the others find IsInitialized set. If
			/// InitializeAsync throws, the flag stays false and the next caller tries again.
			/// </summary>
			public async Task<TimeSeriesCache> GetTimeSeriesCacheAsync(ITimeSeries<TValue> timeSeries)
			{
				ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

				var timeSeriesCache = timeSeriesCaches.GetOrAdd(
					timeSeries,
					(ts) => new TimeSeriesCache(dataContainer, ts, repository));
				if (!timeSeriesCache.IsInitialized)
				{
					using (await timeSeriesCache.Sync.LockAsync())
					{
						if (!timeSeriesCache.IsInitialized)
						{
							TimeSeriesHelper.TraceSource.TraceVerbose(TimeSeriesResources.TraceCacheInitialization, timeSeries.Name, timeSeries.Id);
							await timeSeriesCache.InitializeAsync().ConfigureAwait(false);
							timeSeriesCache.IsInitialized = true;
						}
					}
				}

				return timeSeriesCache;
			}

			/// <summary>
			/// Copies the series caches under a lock on the dictionary, then trims them all
			/// concurrently.
			/// </summary>
			public async Task ClearObsoleteDataSamplesAsync()
			{
				TimeSeriesCache[] timeSeriesCachesArray;
				lock (timeSeriesCaches)
					timeSeriesCachesArray = timeSeriesCaches.Values.ToArray();

				await Task.WhenAll(
					timeSeriesCachesArray.Select(timeSeries => ClearObsoleteDataSamplesAsync(timeSeries))).ConfigureAwait(false);
			}

			/// <summary>
			/// Trims one series under its writer lock. With one hour and newest 12:00, the cutoff
			/// is 11:00; if the newest sample before it is 10:50, everything up to 10:49:59 is
			/// removed, keeping 10:50 as the boundary. The trim takes no cancellation token.
			/// </summary>
			private async Task ClearObsoleteDataSamplesAsync(TimeSeriesCache timeSeriesCache)
			{
				using (await timeSeriesCache.WriterLockAsync(CancellationToken.None))
				{
					var lastTime = timeSeriesCache.LastTime;
					// An empty cache has nothing to trim.
					if (lastTime == null)
						return;

					DateTime? timeSeriesCacheObsoleteEndTime = lastTime.Value - repository.maxCacheDuration;
					timeSeriesCacheObsoleteEndTime = timeSeriesCache.GetTimeBefore(timeSeriesCacheObsoleteEndTime.Value);
					// No sample before the cutoff means nothing lies outside the window.
					if (timeSeriesCacheObsoleteEndTime == null)
						return;

					// Samples after the cleared range remain, so ClearAsync does not reload the
					// cache here.
					await timeSeriesCache.ClearAsync(null, timeSeriesCacheObsoleteEndTime.Value.AddSeconds(-1)).ConfigureAwait(false);
				}
			}

			#endregion
		}

		#endregion

		#region Nested Type: TimeSeriesCache

		/// <summary>
		/// Time-ordered samples of one series, guarded by two locks: the reader/writer lock for
		/// queries and changes, and Sync for the one-time load only.
		/// </summary>
		private sealed class TimeSeriesCache : ITimeValuesCollection<DataSample<TValue>>, IDisposable
		{
			private readonly CachingTimeSeriesRepository<TValue> repository;
			private readonly TimeSeriesDataContainer dataContainer;
			private readonly ITimeSeries<TValue> timeSeries;

			private AsyncReaderWriterLock cacheLock;
			private AsyncLock sync;

			private TimeValuesCollection<DataSample<TValue>>? dataSamples;

			public TimeSeriesCache(TimeSeriesDataContainer dataContainer, ITimeSeries<TValue> timeSeries, CachingTimeSeriesRepository<TValue> repository)
			{
				ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
				ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
				ValidationHelper.IsNotNull(repository, nameof(repository));

				this.dataContainer = dataContainer;
				this.timeSeries = timeSeries;
				this.repository = repository;

				sync = new AsyncLock();
				cacheLock = new AsyncReaderWriterLock();
				dataSamples = new TimeValuesCollection<DataSample<TValue>>();
			}

			public AsyncLock Sync { get { return sync; } }

			public DateTime? FirstTime => dataSamples.FirstTime;

			public DateTime? LastTime => dataSamples.LastTime;

			public int Count => dataSamples.Count;

			/// <summary>
			/// Set by DataContainerDataSamplesCache after the first load; InitializeAsync does not
			/// set it, so reloads after failures leave it true.
			/// </summary>
			public bool IsInitialized { get; set; }

			/// <summary>
			/// Start of the window, the newest cached time minus maxCacheDuration; an empty cache
			/// returns the minimum time, so the first sample saved into it always falls inside.
			/// </summary>
			public DateTime ValidCacheStartTime
			{
				get
				{
					if (dataSamples.Count == 0)
						return DateTimeHelper.UtcMinValueInSeconds;

					return dataSamples.LastTime!.Value - repository.maxCacheDuration;
				}
			}

			/// <summary>
			/// Rebuilds the cache from the inner repository, taking no cancellation token. The
			/// anchor is the newest stored time from GetPropertiesAsync; when that is null the
			/// cache stays empty. With one hour and newest 12:00, samples from 11:00 on are loaded.
			/// If the oldest loaded one is after 11:00, say 11:20, an instant query at
			/// ValidCacheStartTime adds the first sample it returns as the boundary.
			/// </summary>
			public async Task InitializeAsync()
			{
				dataSamples.Clear();
				DateTime? boundaryDataSamplesNewestCreationTime =
								  (await repository.GetPropertiesAsync(dataContainer, timeSeries, CancellationToken.None).ConfigureAwait(false)).LastDataSampleTime;

				if (boundaryDataSamplesNewestCreationTime != null)
				{
					var query = new IntervalTimeSeriesQuery(
						boundaryDataSamplesNewestCreationTime.Value - repository.maxCacheDuration,
						DateTimeHelper.UtcMaxValueInSeconds);

					var timeSeriesDataSamples = (await repository.innerRepository.GetDataSamplesAsync(dataContainer, new ITimeSeries<TValue>[] { timeSeries }, query, CancellationToken.None).ConfigureAwait(false)).Single();
					foreach (DataSample<TValue> dataSample in timeSeriesDataSamples.DataSamples)
						Add(dataSample);

					if (ValidCacheStartTime < timeSeriesDataSamples.DataSamples[0].Time)
					{
						var query2 = new InstantTimeSeriesQuery(ValidCacheStartTime);

						var timeSeriesValueBoundaryStart = (await repository.innerRepository.GetDataSamplesAsync(dataContainer, new ITimeSeries<TValue>[] { timeSeries }, query2, CancellationToken.None).ConfigureAwait(false)).Single();
						if (timeSeriesValueBoundaryStart.DataSamples.Count > 0)
							Add(timeSeriesValueBoundaryStart.DataSamples[0]);
					}
				}
			}

			#region ITimeValuesCollection<DataSample<TValue>> Members

			/// <summary>
			/// Callers dispose the awaited result, typically in a using block, to release the lock.
			/// </summary>
			public AwaitableDisposable<IDisposable> ReaderLockAsync(CancellationToken cancellationToken)
			{
				return cacheLock.ReaderLockAsync(cancellationToken);
			}

			public AwaitableDisposable<IDisposable> WriterLockAsync(CancellationToken cancellationToken)
			{
				return cacheLock.WriterLockAsync(cancellationToken);
			}

			/// <summary>
			/// Times are validated as UTC with no milliseconds, the form every stored time is
			/// expected to take.
			/// </summary>
			public IEnumerable<DataSample<TValue>> GetValues(DateTime time)
			{
				ValidationHelper.IsUtcDateTime(time, nameof(time));
				ValidationHelper.HasNoMillisecond(time, nameof(time));

				return dataSamples.GetValues(time);
			}

			public IEnumerable<DataSample<TValue>> GetValuesAfter(DateTime time)
			{
				ValidationHelper.IsUtcDateTime(time, nameof(time));
				ValidationHelper.HasNoMillisecond(time, nameof(time));

				return dataSamples.GetValuesAfter(time);
			}

			public IEnumerable<DataSample<TValue>> GetValuesBefore(DateTime time)
			{
				ValidationHelper.IsUtcDateTime(time, nameof(time));
				ValidationHelper.HasNoMillisecond(time, nameof(time));

				return dataSamples.GetValuesBefore(time);
			}

			#endregion

			#region IEnumerable<DataSample<TValue>> Members

			public IEnumerator<DataSample<TValue>> GetEnumerator()
			{
				return dataSamples.GetEnumerator();
			}

			/// <summary>
			/// Removes samples between startTime and endTime, with null meaning open-ended, and
			/// lowers the counter by the number removed. If something was removed and no sample
			/// remained after endTime, the newest samples are gone and the window is no longer
			/// anchored, so the cache reloads from the inner repository. Deleting 11:30 onward when
			/// the newest is 12:00 triggers that reload; a trim ending at 10:49:59 does not.
			/// </summary>
			public async Task<int> ClearAsync(DateTime? startTime, DateTime? endTime)
			{
				ValidationHelper.IsUtcDateTime(startTime, nameof(startTime));
				ValidationHelper.HasNoMillisecond(startTime, nameof(startTime));
				ValidationHelper.IsUtcDateTime(endTime, nameof(endTime));
				ValidationHelper.HasNoMillisecond(endTime, nameof(endTime));
				System.Diagnostics.Contracts.ContractReboot.Requires(!startTime.HasValue || !endTime.HasValue || startTime.Value <= endTime.Value);

				// Checked before clearing, since afterwards the answer would differ; a null
				// endTime always counts as having nothing after it.
				bool hadValuesAfter = endTime.HasValue && dataSamples.GetTimeAfter(endTime.Value.AddSeconds(1)) is not null;

				int dataSamplesDeleted = dataSamples.Clear(startTime, endTime);

				repository.cachedDataSamplesCountCounter.DecrementBy(dataSamplesDeleted);

				if (dataSamplesDeleted > 0) // Something was deleted. Try to retrieve boundary values and resynchronize.
				{
					if (!hadValuesAfter) // Check to see that the time to clear contained the end of the "valid" data samples for this timeseries.
						await InitializeAsync().ConfigureAwait(false);
				}

				return dataSamplesDeleted;
			}

			public DateTime? GetTimeBefore(DateTime time)
			{
				ValidationHelper.IsUtcDateTime(time, nameof(time));
				ValidationHelper.HasNoMillisecond(time, nameof(time));

				return dataSamples.GetTimeBefore(time);
			}

			#endregion

			#region Instance Methods

			/// <summary>
			/// Each added sample raises the cached-sample counter by one.
			/// </summary>
			public void Add(DataSample<TValue> dataSample)
			{
				ValidationHelper.IsNotNull(dataSample, nameof(dataSample));

				dataSamples.Add(dataSample.Time, dataSample);

				repository.cachedDataSamplesCountCounter.Increment();
			}

			public void Remove(IReadOnlyCollection<DataSample> dataSamples)
			{
				ValidationHelper.IsNotNull(dataSamples, nameof(dataSamples));

				foreach (var dataSample in dataSamples)
					Remove(dataSample);
			}

			/// <summary>
			/// Removes whatever is stored at the sample's time, whichever instance it is, and
			/// lowers the counter by one.
			/// </summary>
			public void Remove(DataSample dataSample)
			{
				ValidationHelper.IsNotNull(dataSample, nameof(dataSample));

				repository.cachedDataSamplesCountCounter.Decrement();

				dataSamples.Remove(dataSample.Time, (ds) => true);
			}

			#endregion

			#region IDisposable Members

			/// <summary>
			/// Lowers the counter by the number still held and drops the collection.
			/// </summary>
			public void Dispose()
			{
				if (dataSamples != null)
				{
					repository.cachedDataSamplesCountCounter.DecrementBy(dataSamples.Count);
					dataSamples = null;
				}
			}

			#endregion

			#region IEnumerable Members

			[ExcludeFromCodeCoverage]
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			#endregion
		}

		#endregion

		#region Nested Type: CompositeTimeDataSamplesCollection

		/// <summary>
		/// Chains time-ordered, non-overlapping collections, earliest first, into one searchable
		/// view. Only the lookup and enumeration members work; FirstTime, LastTime and Count throw,
		/// so a composite cannot be nested inside another.
		/// </summary>
		private sealed class CompositeTimeDataSamplesCollection : ITimeValuesCollection<DataSample<TValue>>
		{
			private readonly ITimeValuesCollection<DataSample<TValue>>[] collections;

			public CompositeTimeDataSamplesCollection(params ITimeValuesCollection<DataSample<TValue>>[] collections)
			{
				ValidationHelper.IsNotNull(collections, nameof(collections));
				System.Diagnostics.Contracts.ContractReboot.Requires<ArgumentException>(System.Diagnostics.Contracts.ContractReboot.ForAll(collections, collection => collection != null));

				this.collections = collections;
			}

			[ExcludeFromCodeCoverage]
			DateTime? ITimeValuesCollection<DataSample<TValue>>.FirstTime
			{
				get { throw new NotImplementedException(); }
			}

			[ExcludeFromCodeCoverage]
			DateTime? ITimeValuesCollection<DataSample<TValue>>.LastTime
			{
				get { throw new NotImplementedException(); }
			}

			[ExcludeFromCodeCoverage]
			int ITimeValuesCollection<DataSample<TValue>>.Count
			{
				get { throw new NotImplementedException(); }
			}

			/// <summary>
			/// Serves a time from the first non-empty collection whose range covers it, or returns
			/// an empty result if none does.
			/// </summary>
			public IEnumerable<DataSample<TValue>> GetValues(DateTime time)
			{
				ValidationHelper.IsUtcDateTime(time, nameof(time));
				ValidationHelper.HasNoMillisecond(time, nameof(time));

				foreach (var timeSeriesDataSamples in collections)
				{
					if (timeSeriesDataSamples.Count > 0 && time >= timeSeriesDataSamples.FirstTime && time <= timeSeriesDataSamples.LastTime)
						return timeSeriesDataSamples.GetValues(time);
				}
				return Enumerable.Empty<DataSample<TValue>>();
			}

			/// <summary>
			/// Starts in the first non-empty collection whose last time is at or after the given
			/// time, then appends every later collection in full. With fetched samples 10:10 and
			/// 10:30 before a cache from 10:40, time 10:20 yields 10:30 and then the whole cache;
			/// if no collection qualifies the result is empty.
			/// </summary>
			public IEnumerable<DataSample<TValue>> GetValuesAfter(DateTime time)
			{
				ValidationHelper.IsUtcDateTime(time, nameof(time));
				ValidationHelper.HasNoMillisecond(time, nameof(time));

				IEnumerable<DataSample<TValue>> enumeration = Enumerable.Empty<DataSample<TValue>>();
				int i;
				for (i = 0; i < collections.Length; i++)
				{
					if (collections[i].Count > 0 && time <= collections[i].LastTime!.Value)
					{
						enumeration = collections[i].GetValuesAfter(time);
						break;
					}
				}

				// Continues after the collection that matched; after no match the index is already
				// past the end, so nothing is appended.
				for (i++; i < collections.Length; i++)
					enumeration = enumeration.Concat(collections[i]);

				return enumeration;
			}

			/// <summary>
			/// Mirror of GetValuesAfter: starts in the last collection whose first time is at or
			/// before the given time, then appends the earlier collections, later ones first.
			/// </summary>
			public IEnumerable<DataSample<TValue>> GetValuesBefore(DateTime time)
			{
				ValidationHelper.IsUtcDateTime(time, nameof(time));
				ValidationHelper.HasNoMillisecond(time, nameof(time));

				IEnumerable<DataSample<TValue>> enumeration = Enumerable.Empty<DataSample<TValue>>();
				int i;
				for (i = collections.Length - 1; i >= 0; i--)
				{
					if (collections[i].Count > 0 && collections[i].FirstTime!.Value <= time)
					{
						enumeration = collections[i].GetValuesBefore(time);
						break;
					}
				}

				for (i--; i >= 0; i--)
					enumeration = enumeration.Concat(collections[i]);

				return enumeration;
			}

			public IEnumerator<DataSample<TValue>> GetEnumerator()
			{
				// Enumerating the composite enumerates every sample from the earliest
				// representable time.
				return GetValuesAfter(DateTimeHelper.UtcMinValueInSeconds).GetEnumerator();
			}

			[ExcludeFromCodeCoverage]
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				throw new NotImplementedException();
			}
		}

		#endregion
	}
}
