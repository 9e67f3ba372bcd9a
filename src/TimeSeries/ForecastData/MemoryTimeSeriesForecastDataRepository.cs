using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s.Collections;
using FendaVia.Em2s.TimeSeries.DataContainers;

namespace FendaVia.Em2s.TimeSeries.ForecastData
{
    /// <summary>
    /// Stores the forecasts of time series in the memory of the process. There is one instance per
    /// value type, <see cref="Instance"/>, shared by the whole process; time series are told apart
    /// by their data container and their identifier, and forecasts by their time. A forecast of a
    /// time series holds one data sample per time, the last one saved.
    /// </summary>
    /// <typeparam name="TValue">The type of the values.</typeparam>
    /// <remarks>This class is thread-safe.</remarks>
    public sealed class MemoryTimeSeriesForecastDataRepository<TValue> : ITimeSeriesForecastDataRepository<TValue>
    {
        private readonly ConcurrentDictionary<(int DataContainerId, Guid TimeSeriesId), TimeSeriesForecastData> timeSeriesData = new();

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryTimeSeriesForecastDataRepository{TValue}"/> class.
        /// </summary>
        private MemoryTimeSeriesForecastDataRepository()
        {
        }

        /// <summary>
        /// Gets the repository of the process for the value type <typeparamref name="TValue"/>.
        /// </summary>
        public static MemoryTimeSeriesForecastDataRepository<TValue> Instance { get; } = new MemoryTimeSeriesForecastDataRepository<TValue>();

        /// <inheritdoc />
        public Task<IReadOnlyList<TimeSeriesForecasts>> GetForecastsAsync(TimeSeriesDataContainer dataContainer,
            IReadOnlyList<TimeSeriesBase> timeSeries, ForecastIntervalQuery query, CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.IsNotNull(query, nameof(query));
            cancellationToken.ThrowIfCancellationRequested();

            var result = new TimeSeriesForecasts[timeSeries.Count];
            for (int index = 0; index < result.Length; index++)
            {
                TimeSeriesForecastData data = Find(dataContainer, timeSeries[index]);
                result[index] = new TimeSeriesForecasts(timeSeries[index],
                    data?.GetForecasts(query) ?? Array.Empty<Forecast>());
            }

            return Task.FromResult<IReadOnlyList<TimeSeriesForecasts>>(result);
        }

        /// <summary>
        /// Gets the data samples of one forecast of time series in the interval of a query, in
        /// ascending time order. A time series with no forecast at the time of the query gets
        /// that forecast with no data samples.
        /// </summary>
        /// <param name="dataContainer">The data container.</param>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="query">The query.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task whose result is the forecast data samples of each time series.</returns>
        public Task<IReadOnlyList<TimeSeriesForecastDataSamples<TValue>>> GetDataSamplesAsync(TimeSeriesDataContainer dataContainer,
            IReadOnlyList<ITimeSeries<TValue>> timeSeries, TimeSeriesForecastDataIntervalQuery query,
            CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.IsNotNull(query, nameof(query));
            cancellationToken.ThrowIfCancellationRequested();

            var result = new TimeSeriesForecastDataSamples<TValue>[timeSeries.Count];
            for (int index = 0; index < result.Length; index++)
            {
                TimeSeriesForecastData data = Find(dataContainer, timeSeries[index]);
                ForecastDataSamples<TValue> forecast = data?.GetDataSamples(query)
                    ?? new ForecastDataSamples<TValue>(new Forecast(query.ForecastTime), Array.Empty<DataSample<TValue>>());
                result[index] = new TimeSeriesForecastDataSamples<TValue>(timeSeries[index], forecast);
            }

            return Task.FromResult<IReadOnlyList<TimeSeriesForecastDataSamples<TValue>>>(result);
        }

        /// <summary>
        /// Saves forecast data samples of time series; a data sample replaces the one stored at
        /// the same time in the same forecast. Each stored data sample carries the time of the save
        /// as its <see cref="DataSample.UpdatedTime"/>.
        /// </summary>
        /// <param name="dataContainer">The data container.</param>
        /// <param name="timeSeriesForecastDataSamples">The forecast data samples of each time series.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task whose result is, for each time series, each data sample given and as it was stored.</returns>
        public Task<SavedForecastDataSamplesResult<TValue>> SaveDataSamplesAsync(TimeSeriesDataContainer dataContainer,
            IReadOnlyList<TimeSeriesForecastDataSamples<TValue>> timeSeriesForecastDataSamples,
            CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
            ValidationHelper.AllItemsAreNotNull(timeSeriesForecastDataSamples, nameof(timeSeriesForecastDataSamples));
            cancellationToken.ThrowIfCancellationRequested();

            DateTime updatedTime = DateTimeHelper.UtcNowInSeconds;
            var result = new SavedTimeSeriesForecastDataSamples<TValue>[timeSeriesForecastDataSamples.Count];
            for (int index = 0; index < result.Length; index++)
            {
                TimeSeriesForecastDataSamples<TValue> dataSamples = timeSeriesForecastDataSamples[index];
                TimeSeriesForecastData data = timeSeriesData.GetOrAdd(
                    (dataContainer.Id, dataSamples.TimeSeries.Id), _ => new TimeSeriesForecastData());
                result[index] = new SavedTimeSeriesForecastDataSamples<TValue>(dataSamples.TimeSeries, dataSamples.Forecast.Forecast,
                    data.Save(dataSamples.Forecast, updatedTime));
            }

            return Task.FromResult(new SavedForecastDataSamplesResult<TValue>(result));
        }

        private TimeSeriesForecastData Find(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

            timeSeriesData.TryGetValue((dataContainer.Id, timeSeries.Id), out TimeSeriesForecastData data);
            return data;
        }

        /// <summary>
        /// The stored forecasts of one time series in one data container. Every member locks the
        /// instance, so the results are consistent snapshots.
        /// </summary>
        private sealed class TimeSeriesForecastData
        {
            private readonly object sync = new object();

            /// <summary>
            /// The forecasts by time, each with its data samples, one per time.
            /// </summary>
            private readonly SortedList<DateTime, (Forecast Forecast, TimeValuesCollection<DataSample<TValue>> DataSamples)> forecasts = new();

            public IReadOnlyList<Forecast> GetForecasts(ForecastIntervalQuery query)
            {
                lock (sync)
                {
                    return forecasts
                        .Where(forecast => forecast.Key >= query.StartTime && forecast.Key <= query.EndTime)
                        .Select(forecast => forecast.Value.Forecast)
                        .ToArray();
                }
            }

            public ForecastDataSamples<TValue> GetDataSamples(TimeSeriesForecastDataIntervalQuery query)
            {
                lock (sync)
                {
                    if (!forecasts.TryGetValue(query.ForecastTime, out var forecast))
                    {
                        return null;
                    }

                    IntervalTimeSeriesQuery dataSamplesQuery = query.DataSamplesQuery;
                    IEnumerable<DataSample<TValue>> selected = forecast.DataSamples
                        .GetValuesAfter(dataSamplesQuery.StartTime)
                        .TakeWhile(dataSample => dataSample.Time <= dataSamplesQuery.EndTime);

                    return new ForecastDataSamples<TValue>(forecast.Forecast,
                        TimeSeriesDataSampleHelper.FilterDataSamples(selected, dataSamplesQuery).ToArray());
                }
            }

            public IReadOnlyList<SavedDataSample<TValue>> Save(ForecastDataSamples<TValue> forecastDataSamples, DateTime updatedTime)
            {
                IReadOnlyList<DataSample<TValue>> requested = forecastDataSamples.DataSamples;
                var saved = new SavedDataSample<TValue>[requested.Count];

                lock (sync)
                {
                    DateTime forecastTime = forecastDataSamples.Forecast.Time;
                    if (!forecasts.TryGetValue(forecastTime, out var forecast))
                    {
                        forecast = (forecastDataSamples.Forecast, new TimeValuesCollection<DataSample<TValue>>());
                        forecasts.Add(forecastTime, forecast);
                    }

                    for (int index = 0; index < saved.Length; index++)
                    {
                        DataSample<TValue> final = requested[index].Create().WithUpdatedTime(updatedTime).Build();

                        forecast.DataSamples.Remove(final.Time, _ => true);
                        forecast.DataSamples.Add(final.Time, final);
                        saved[index] = new SavedDataSample<TValue>(requested[index], final);
                    }
                }

                return saved;
            }
        }
    }
}
