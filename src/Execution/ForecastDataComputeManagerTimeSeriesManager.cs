/*
 * Sends a computation's reads and writes to the forecast data of the one Forecast given at
 * construction, not to observed data. Single-time and interval reads become forecast queries
 * anchored at that forecast's time. Saves are written straight away as forecast samples of that
 * forecast.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;


namespace FendaVia.Em2s.Execution
{
    internal sealed class ForecastDataComputeManagerTimeSeriesManager : IComputeManagerTimeSeriesManager
    {
        private readonly Forecast forecast;

        public ForecastDataComputeManagerTimeSeriesManager(Forecast forecast)
        {
            ValidationHelper.IsNotNull(forecast, nameof(forecast));
            this.forecast = forecast;
        }

        public DataSample? GetDataSample(TimeSeriesBase timeSeries, InstantTimeSeriesQuery query)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.IsNotNull(query, nameof(query));

            // An instant read becomes a forecast interval query whose start and end are both
            // query.Time. The lines below copy the status, tag and validity filters so the
            // forecast read matches the same records.
            var forecastQuery = new TimeSeriesForecastDataIntervalQuery(forecast.Time, query.Time, query.Time);
            forecastQuery.DataSamplesQuery.IncludeRecordByStatus = query.IncludeRecordByStatus;
            forecastQuery.DataSamplesQuery.IncludeTags = query.IncludeTags;
            forecastQuery.DataSamplesQuery.IsValid = query.IsValid;
            forecastQuery.DataSamplesQuery.Status.Includes.AddRange(query.Status.Includes);
            forecastQuery.DataSamplesQuery.Status.Excludes.AddRange(query.Status.Excludes);

            // SingleOrDefault returns null when no sample matches at that time. It throws
            // InvalidOperationException if more than one matches.
            return timeSeries.GetForecastDataSamplesInternal(forecastQuery).SingleOrDefault();
        }

        public DataSample[]? GetDataSamples(TimeSeriesBase timeSeries, IntervalTimeSeriesQuery query)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.IsNotNull(query, nameof(query));

            var forecastQuery = new TimeSeriesForecastDataIntervalQuery(forecast.Time, query);

            return timeSeries.GetForecastDataSamplesInternal(forecastQuery).WrapToArray();
        }

        public IList<DataSample<TValue>> SaveDataSamples<TValue>(TimeSeriesBase<TValue> timeSeries,
            IList<DataSample<TValue>> dataSamples)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.AllItemsAreNotNull(dataSamples, nameof(dataSamples));

            // The samples are tied to this manager's forecast, so they are saved under that
            // forecast's time.
            var forecastSamples = new ForecastDataSamples<TValue>(forecast, dataSamples.AsReadOnlyList());

            return timeSeries.SaveForecastDataSamplesInternal(forecastSamples);
        }
    }
}
