/*
 * Keeps an in-memory copy of one time series' samples for the nodes that consume it. On the first
 * query, InitializeCacheIfNeeded asks the computation graph for the series' following dependencies
 * and turns each successor interval into an input query. It merges those queries into one covering
 * range through AggregateIntervalInputTimeSeriesQueries and loads that range, plus any needed
 * boundary samples, from the time series manager. GetDataSamples then answers every query from the
 * cached collection. Clear drops the collection so the next query reloads it, and dataSamplesSync
 * guards the shared field.
 */
using FendaVia.Em2s.Collections;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using Lordetro.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Em2s.Execution;

internal sealed class TimeSeriesComputeCache : IInputTimeSeriesRepository
{
	private readonly TimeSeriesBase timeSeries;
	private readonly ComputeManagerContext context;

	private readonly object dataSamplesSync;
	/// <summary>
	/// Null until the first load and again after Clear. Once set, the collection is not changed
	/// here, so readers use it without taking the lock.
	/// </summary>
	private TimeValuesCollection<DataSample>? dataSamples;

	public TimeSeriesComputeCache(TimeSeriesBase timeSeries, ComputeManagerContext context)
	{
		ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
		ValidationHelper.IsNotNull(context, nameof(context));

		this.timeSeries = timeSeries;
		this.context = context;

		dataSamplesSync = new();
	}

	public IReadOnlyList<DataSample> GetDataSamples(IntervalInputTimeSeriesQuery query)
	{
		ValidationHelper.IsNotNull(query, nameof(query));

		TimeValuesCollection<DataSample> samples = InitializeCacheIfNeeded();

		List<DataSample> samplesList = new();

		DateTime timeStart = query.StartTime;

		// The first value from GetValuesBefore(timeStart) is taken. If it lies exactly at the
		// start, the range scan moves one second later so that sample is not added twice: a start
		// of 10:00:00 with a sample at 10:00:00 scans from 10:00:01.
		if (query.IncludeBeginningDataSample)
		{
			samplesList.AddRange(samples.GetValuesBefore(timeStart).Take(1));
			if (samplesList.Count > 0 && samplesList[0].Time == timeStart)
			{
				timeStart = timeStart.AddSeconds(1);
			}
		}

		// Takes samples from timeStart up to and including EndTime.
		samplesList.AddRange(samples.GetValuesAfter(timeStart).TakeWhile(dataSample => dataSample.Time <= query.EndTime));

		if (query.IncludeEndingDataSample)
		{
			// An ending sample, the first value from GetValuesAfter(EndTime), is added only when
			// the range did not already reach EndTime exactly.
			if (samplesList.Count == 0 || samplesList.Last().Time < query.EndTime)
			{
				samplesList.AddRange(samples.GetValuesAfter(query.EndTime).Take(1));
			}
		}

		return samplesList;
	}

	public void Clear()
	{
		lock (dataSamplesSync)
		{
			dataSamples = null;
		}
	}

	/// <summary>
	/// Merges the queries into one. The start is the earliest effective start, the end is the
	/// latest end, and each include flag is true if any query sets it. A query without a beginning
	/// sample has its start moved one second later: (10:00:00, excluded) with (09:59:30, included)
	/// gives 09:59:30, and (10:00:00, excluded) alone gives 10:00:01. The list must not be empty.
	/// </summary>
	private static IntervalInputTimeSeriesQuery AggregateIntervalInputTimeSeriesQueries(IReadOnlyList<IntervalInputTimeSeriesQuery> queries)
	{
		bool includeBeginningDataSample = queries[0].IncludeBeginningDataSample;
		bool includeEndingDataSample = queries[0].IncludeEndingDataSample;

		DateTime truncatedTimeStart = queries[0].StartTime;
		if (!includeBeginningDataSample)
		{
			truncatedTimeStart = truncatedTimeStart.AddSeconds(1);
		}

		DateTime truncatedTimeEnd = queries[0].EndTime;

		for (int i = 1; i < queries.Count; ++i)
		{
			DateTime currentTimeStart = queries[i].StartTime;
			if (!queries[i].IncludeBeginningDataSample)
			{
				currentTimeStart = currentTimeStart.AddSeconds(1);
			}

			if (currentTimeStart < truncatedTimeStart)
			{
				truncatedTimeStart = currentTimeStart;
			}

			if (truncatedTimeEnd < queries[i].EndTime)
			{
				truncatedTimeEnd = queries[i].EndTime;
			}

			if (!includeBeginningDataSample)
			{
				includeBeginningDataSample = queries[i].IncludeBeginningDataSample;
			}

			if (!includeEndingDataSample)
			{
				includeEndingDataSample = queries[i].IncludeEndingDataSample;
			}
		}

		return new(truncatedTimeStart, truncatedTimeEnd, includeBeginningDataSample, includeEndingDataSample);
	}

	/// <summary>
	/// Yields one input query per interval of the successor node. Periodic configurations take both
	/// include flags from the window and yield nothing when no input interval is returned. Other
	/// configurations request the beginning sample and not the ending one.
	/// </summary>
	private IEnumerable<IntervalInputTimeSeriesQuery> GetInputTimeSeriesQueries(TimeSeriesComputeNodeDependency followingDependency)
	{
		foreach (FiniteIntervalTime currentComputeFollowingTime in followingDependency.Successor.IntervalsTime)
		{
			InputTimeSeriesWindowConfigurationBase window = followingDependency.Object.Configuration.GetInputWindow(timeSeries);
			if (followingDependency.Object.Configuration is PeriodicComputeMethodConfiguration periodicMethodConfiguration)
			{
				PeriodicComputeMethodIntervalTimeDependency periodicMethodIntervalTimeDependency = new(periodicMethodConfiguration, window, context.Options);
				FiniteIntervalTime inputIntervalTime = periodicMethodIntervalTimeDependency.GetInputIntervalTime(new ComputeIntervalTime(currentComputeFollowingTime));
				if (inputIntervalTime != null)
				{
					yield return new(inputIntervalTime, window.IncludeBeginningDataSample, window.IncludeEndingDataSample);
				}
			}
			else
			{
				TimeSeriesObjectIntervalTimeDependency timeSeriesObjectIntervalTimeDependency = new(followingDependency.Object.Configuration, window, context.Options);
				FiniteIntervalTime inputIntervalTime = timeSeriesObjectIntervalTimeDependency.GetInputIntervalTime(new ComputeIntervalTime(currentComputeFollowingTime));
				yield return new(inputIntervalTime, true, false);
			}
		}
	}

	[SuppressMessage(
		"Reliability",
		"CA2002:Do not lock on objects with weak identity",
		Justification = ReliabilityBySynchronousExecution.ReliabilityNotice)]
	private TimeValuesCollection<DataSample> InitializeCacheIfNeeded()
	{
		TimeValuesCollection<DataSample>? samples = dataSamples;
		if (samples == null)
		{
			// The field is reread under the lock so that concurrent first calls load the data only
			// once.
			lock (dataSamplesSync)
			{
				samples = dataSamples;
				if (samples == null)
				{
					TimeValuesCollection<DataSample> cacheSamples = new();

					List<IntervalInputTimeSeriesQuery> cacheQueries = context.ComputationGraph
						.GetFollowingDependencies(timeSeries)
						.SelectMany(nextTimeSeries => GetInputTimeSeriesQueries(nextTimeSeries))
						.ToList();

					// With no consumers there is nothing to load. An empty collection is cached so
					// later calls skip the graph walk.
					if (!cacheQueries.Any())
					{
						dataSamples = cacheSamples;

						return cacheSamples;
					}

					IntervalInputTimeSeriesQuery truncatedMainInputTimeSeriesQuery = AggregateIntervalInputTimeSeriesQueries(cacheQueries);
					IntervalTimeSeriesQuery truncatedIntervalTimeSeriesQuery = new(truncatedMainInputTimeSeriesQuery.StartTime, truncatedMainInputTimeSeriesQuery.EndTime);

					DataSample[] dataSamplesList = context.TimeSeriesManager.GetDataSamples(timeSeries, truncatedIntervalTimeSeriesQuery);
					foreach (DataSample dataSample in dataSamplesList)
					{
						cacheSamples.Add(dataSample.Time, dataSample);
					}

					// If the loaded range does not start exactly at the aggregated start, the
					// instant sample at that start is fetched. When none exists, a missing-data
					// sample dated at the minimum UTC time is added, so queries asking for a
					// beginning sample still find one.
					if (truncatedMainInputTimeSeriesQuery.IncludeBeginningDataSample)
					{
						if (dataSamplesList.Length == 0 || dataSamplesList[0].Time > truncatedMainInputTimeSeriesQuery.StartTime)
						{
							InstantTimeSeriesQuery beginningDataSampleQuery = new(truncatedMainInputTimeSeriesQuery.StartTime);
							DataSample beginningDataSample = context.TimeSeriesManager.GetDataSample(timeSeries, beginningDataSampleQuery) ?? timeSeries.CreateMissingDataSample(DateTimeHelper.UtcMinValueInSeconds);
							cacheSamples.Add(beginningDataSample.Time, beginningDataSample);
						}
					}

					if (truncatedMainInputTimeSeriesQuery.IncludeEndingDataSample)
					{
						if (dataSamplesList.Length == 0 || dataSamplesList.Last().Time < truncatedMainInputTimeSeriesQuery.EndTime)
						{
							// AfterTime requests the sample following EndTime. Without one, a
							// missing-data sample dated at the maximum UTC time is added.
							InstantTimeSeriesQuery endingDataSampleQuery = new(truncatedMainInputTimeSeriesQuery.EndTime) { AfterTime = true };
							DataSample endingDataSample = context.TimeSeriesManager.GetDataSample(timeSeries, endingDataSampleQuery) ?? timeSeries.CreateMissingDataSample(DateTimeHelper.UtcMaxValueInSeconds);
							cacheSamples.Add(endingDataSample.Time, endingDataSample);
						}
					}

					// The collection is assigned only after it is fully populated, so lock-free
					// readers never see it partly filled.
					dataSamples = cacheSamples;

					return cacheSamples;
				}
			}
		}

		return samples;
	}
}
