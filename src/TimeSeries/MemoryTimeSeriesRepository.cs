using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s.Collections;
using FendaVia.Em2s.TimeSeries.DataContainers;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// <para>
    /// Stores the data samples and the properties of time series in the memory of the process.
    /// There is one instance per value type, <see cref="Instance"/>, shared by the whole process;
    /// time series are told apart by their data container and their identifier.
    /// </para>
    /// <para>
    /// A time series holds one data sample per time, the last one saved. When a saved data sample
    /// replaces one of another status, the replaced one is kept as a status record of that time:
    /// a time keeps at most one record per status. Queries return the status records only when
    /// <see cref="TimeSeriesQueryBase.IncludeRecordByStatus"/> is set, and deleting data samples
    /// deletes their status records too.
    /// </para>
    /// </summary>
    /// <typeparam name="TValue">The type of the values.</typeparam>
    /// <remarks>This class is thread-safe.</remarks>
    public sealed class MemoryTimeSeriesRepository<TValue> : ITimeSeriesRepository<TValue>
    {
        private readonly ConcurrentDictionary<(int DataContainerId, Guid TimeSeriesId), TimeSeriesData> timeSeriesData = new();

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryTimeSeriesRepository{TValue}"/> class.
        /// </summary>
        private MemoryTimeSeriesRepository()
        {
        }

        /// <summary>
        /// Gets the repository of the process for the value type <typeparamref name="TValue"/>.
        /// </summary>
        public static MemoryTimeSeriesRepository<TValue> Instance { get; } = new MemoryTimeSeriesRepository<TValue>();

        /// <inheritdoc />
        public Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync(TimeSeriesDataContainer dataContainer,
            IReadOnlyList<ITimeSeries<TValue>> timeSeries, IntervalTimeSeriesQuery query, CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.IsNotNull(query, nameof(query));
            cancellationToken.ThrowIfCancellationRequested();

            return Read(dataContainer, timeSeries, data => data.GetDataSamples(query));
        }

        /// <inheritdoc />
        public Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync(TimeSeriesDataContainer dataContainer,
            IReadOnlyList<ITimeSeries<TValue>> timeSeries, InstantTimeSeriesQuery query, CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.IsNotNull(query, nameof(query));
            cancellationToken.ThrowIfCancellationRequested();

            return Read(dataContainer, timeSeries, data => data.GetDataSamples(query));
        }

        /// <summary>
        /// Reads the samples of each series with the given read; a series with nothing stored gives none.
        /// </summary>
        private Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> Read(TimeSeriesDataContainer dataContainer,
            IReadOnlyList<ITimeSeries<TValue>> timeSeries, Func<TimeSeriesData, IReadOnlyList<DataSample<TValue>>> read)
        {
            var result = new TimeSeriesDataSamples<TValue>[timeSeries.Count];
            for (int index = 0; index < result.Length; index++)
            {
                TimeSeriesData data = Find(dataContainer, timeSeries[index]);
                result[index] = new TimeSeriesDataSamples<TValue>(timeSeries[index],
                    data == null ? Array.Empty<DataSample<TValue>>() : read(data));
            }

            return Task.FromResult<IReadOnlyList<TimeSeriesDataSamples<TValue>>>(result);
        }

        /// <summary>
        /// Saves data samples of time series; a data sample replaces the one stored at the same
        /// time. Each stored data sample carries the time of the save as its
        /// <see cref="DataSample.UpdatedTime"/>.
        /// </summary>
        /// <param name="dataContainer">The data container.</param>
        /// <param name="timeSeriesDataSamples">The data samples of each time series.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task whose result is, for each time series, each data sample given and as it was stored.</returns>
        public Task<SavedDataSamplesResult<TValue>> SaveDataSamplesAsync(TimeSeriesDataContainer dataContainer,
            IReadOnlyList<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples, CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
            ValidationHelper.AllItemsAreNotNull(timeSeriesDataSamples, nameof(timeSeriesDataSamples));
            cancellationToken.ThrowIfCancellationRequested();

            DateTime updatedTime = DateTimeHelper.UtcNowInSeconds;
            var result = new SavedTimeSeriesDataSamples<TValue>[timeSeriesDataSamples.Count];
            for (int index = 0; index < result.Length; index++)
            {
                TimeSeriesDataSamples<TValue> dataSamples = timeSeriesDataSamples[index];
                TimeSeriesData data = GetOrAdd(dataContainer, dataSamples.TimeSeries);
                result[index] = new SavedTimeSeriesDataSamples<TValue>(dataSamples.TimeSeries, data.Save(dataSamples.DataSamples, updatedTime));
            }

            return Task.FromResult(new SavedDataSamplesResult<TValue>(result));
        }

        /// <inheritdoc />
        public Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(TimeSeriesDataContainer dataContainer,
            TimeSeriesDataSamplesDeletionCriteria criteria, TimeSeriesDataSamplesDeletionOptions options,
            CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
            ValidationHelper.IsNotNull(criteria, nameof(criteria));
            ValidationHelper.IsNotNull(options, nameof(options));
            cancellationToken.ThrowIfCancellationRequested();

            var result = new DeletedTimeSeriesDataSamplesResult[criteria.TimeSeries.Count];
            for (int index = 0; index < result.Length; index++)
            {
                TimeSeriesDataSamplesDeletion deletion = criteria.TimeSeries[index];
                IntervalTime interval = deletion.Criteria.IntervalTime;
                TimeSeriesData data = Find(dataContainer, deletion.TimeSeries);
                result[index] = new DeletedTimeSeriesDataSamplesResult(deletion.TimeSeries,
                    data?.DeleteDataSamples(interval.Start, interval.End) ?? 0);
            }

            return Task.FromResult(new DeletedDataSamplesResult(result));
        }

        /// <summary>
        /// Deletes the status records of data samples of time series; the data samples themselves
        /// are kept.
        /// </summary>
        /// <param name="dataContainer">The data container.</param>
        /// <param name="criteria">The status records to delete.</param>
        /// <param name="options">The deletion options.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task that represents the deletion.</returns>
        public Task DeleteDataSamplesStatusRecordsAsync(TimeSeriesDataContainer dataContainer,
            TimeSeriesDataSamplesStatusRecordsDeletionCriteria criteria, TimeSeriesDataSamplesStatusRecordsDeletionOptions options,
            CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
            ValidationHelper.IsNotNull(criteria, nameof(criteria));
            ValidationHelper.IsNotNull(options, nameof(options));
            cancellationToken.ThrowIfCancellationRequested();

            foreach (TimeSeriesDataSamplesStatusRecordsDeletion deletion in criteria.TimeSeries)
            {
                IntervalTime interval = deletion.Criteria.IntervalTime;
                Find(dataContainer, deletion.TimeSeries)?.DeleteStatusRecords(interval.Start, interval.End);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets the properties of a time series: the times of its first and last data samples,
        /// and the last compute time and lock time last saved; all are <see langword="null"/>
        /// for a time series that has nothing stored.
        /// </summary>
        /// <param name="dataContainer">The data container.</param>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task whose result is the properties.</returns>
        public Task<ITimeSeriesProperties> GetPropertiesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries<TValue> timeSeries,
            CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            cancellationToken.ThrowIfCancellationRequested();

            TimeSeriesData data = Find(dataContainer, timeSeries);
            ITimeSeriesProperties properties = data?.GetProperties() ?? new TimeSeriesProperties(null, null, null, null);

            return Task.FromResult(properties);
        }

        /// <inheritdoc />
        public Task SavePropertiesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries<TValue> timeSeries,
            ITimeSeriesPersistableProperties properties, CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.IsNotNull(properties, nameof(properties));
            cancellationToken.ThrowIfCancellationRequested();

            GetOrAdd(dataContainer, timeSeries).SaveProperties(properties);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Does nothing: the repository is shared by the whole process, so the managers that use
        /// it and dispose it leave the stored data in place.
        /// </summary>
        public void Dispose()
        {
        }

        private TimeSeriesData Find(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

            timeSeriesData.TryGetValue((dataContainer.Id, timeSeries.Id), out TimeSeriesData data);
            return data;
        }

        private TimeSeriesData GetOrAdd(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

            return timeSeriesData.GetOrAdd((dataContainer.Id, timeSeries.Id), _ => new TimeSeriesData());
        }

        /// <summary>
        /// The stored data of one time series in one data container. Every member locks the
        /// instance, so the results are consistent snapshots.
        /// </summary>
        private sealed class TimeSeriesData
        {
            private readonly object sync = new object();

            /// <summary>
            /// The data samples, one per time.
            /// </summary>
            private readonly TimeValuesCollection<DataSample<TValue>> dataSamples = new TimeValuesCollection<DataSample<TValue>>();

            /// <summary>
            /// The status records: at each time of a data sample, the last replaced data sample of
            /// each status other than the status of the data sample, oldest first.
            /// </summary>
            private readonly TimeValuesCollection<DataSample<TValue>> statusRecords = new TimeValuesCollection<DataSample<TValue>>();

            private DateTime? lastComputeTime;
            private DateTime? lockTime;

            public IReadOnlyList<DataSample<TValue>> GetDataSamples(IntervalTimeSeriesQuery query)
            {
                lock (sync)
                {
                    IEnumerable<DataSample<TValue>> selected = dataSamples
                        .GetValuesAfter(query.StartTime)
                        .TakeWhile(dataSample => dataSample.Time <= query.EndTime);

                    if (query.IncludeRecordByStatus)
                    {
                        selected = selected.SelectMany(dataSample => statusRecords.GetValues(dataSample.Time).Append(dataSample));
                    }

                    return TimeSeriesDataSampleHelper.FilterDataSamples(selected, query).ToArray();
                }
            }

            public IReadOnlyList<DataSample<TValue>> GetDataSamples(InstantTimeSeriesQuery query)
            {
                lock (sync)
                {
                    IEnumerable<DataSample<TValue>> selected;
                    if (query.AfterTime)
                    {
                        selected = dataSamples.GetValuesAfter(query.Time);
                        if (query.IncludeRecordByStatus)
                        {
                            selected = selected.SelectMany(dataSample => statusRecords.GetValues(dataSample.Time).Append(dataSample));
                        }
                    }
                    else
                    {
                        selected = dataSamples.GetValuesBefore(query.Time);
                        if (query.IncludeRecordByStatus)
                        {
                            // Newest first, so the status records of a time come after its data
                            // sample, the latest record first.
                            selected = selected.SelectMany(dataSample => statusRecords.GetValues(dataSample.Time).Reverse().Prepend(dataSample));
                        }
                    }

                    return TimeSeriesDataSampleHelper.FilterDataSamples(selected, query).Take(query.DataSampleCount).ToArray();
                }
            }

            public IReadOnlyList<SavedDataSample<TValue>> Save(IReadOnlyList<DataSample<TValue>> requested, DateTime updatedTime)
            {
                var saved = new SavedDataSample<TValue>[requested.Count];

                lock (sync)
                {
                    for (int index = 0; index < saved.Length; index++)
                    {
                        DataSample<TValue> final = requested[index].Create().WithUpdatedTime(updatedTime).Build();
                        DateTime time = final.Time;
                        DataSample<TValue> replaced = dataSamples.GetValues(time).SingleOrDefault();

                        // The new data sample takes the place of the record of its own status.
                        statusRecords.Remove(time, record => record.Status == final.Status);

                        if (replaced != null)
                        {
                            dataSamples.Remove(time, _ => true);

                            if (replaced.Status != final.Status)
                            {
                                statusRecords.Add(time, replaced);
                            }
                        }

                        dataSamples.Add(time, final);
                        saved[index] = new SavedDataSample<TValue>(requested[index], final);
                    }
                }

                return saved;
            }

            public int DeleteDataSamples(DateTime? startTime, DateTime? endTime)
            {
                lock (sync)
                {
                    statusRecords.Clear(startTime, endTime);
                    return dataSamples.Clear(startTime, endTime);
                }
            }

            public void DeleteStatusRecords(DateTime? startTime, DateTime? endTime)
            {
                lock (sync)
                {
                    statusRecords.Clear(startTime, endTime);
                }
            }

            public ITimeSeriesProperties GetProperties()
            {
                lock (sync)
                {
                    return new TimeSeriesProperties(dataSamples.FirstTime, dataSamples.LastTime, lastComputeTime, lockTime);
                }
            }

            public void SaveProperties(ITimeSeriesPersistableProperties properties)
            {
                lock (sync)
                {
                    lastComputeTime = properties.LastComputeTime;
                    lockTime = properties.LockTime;
                }
            }
        }

        /// <summary>
        /// A snapshot of the properties of a time series.
        /// </summary>
        private sealed class TimeSeriesProperties : ITimeSeriesProperties
        {
            public TimeSeriesProperties(DateTime? firstDataSampleTime, DateTime? lastDataSampleTime, DateTime? lastComputeTime, DateTime? lockTime)
            {
                FirstDataSampleTime = firstDataSampleTime;
                LastDataSampleTime = lastDataSampleTime;
                LastComputeTime = lastComputeTime;
                LockTime = lockTime;
            }

            public DateTime? FirstDataSampleTime { get; }

            public DateTime? LastDataSampleTime { get; }

            public DateTime? LastComputeTime { get; }

            public DateTime? LockTime { get; }
        }
    }
}
