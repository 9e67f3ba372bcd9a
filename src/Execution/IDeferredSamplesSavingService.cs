/*
 * Splits sample saving into two phases. The Queue methods take observed samples or forecast
 * samples for a typed time series. The Execute methods then save, asynchronously and with optional
 * cancellation, what was queued for an untyped time series, and for forecasts they also take a
 * specific forecast.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Em2s.Execution
{
    internal interface IDeferredSamplesSavingService
    {
        void QueueDeferredObservedSamplesSaving<TValue>(TimeSeriesBase<TValue> timeSeries, IReadOnlyCollection<DataSample<TValue>> dataSamples);
        void QueueDeferredForecastSamplesSaving<TValue>(TimeSeriesBase<TValue> timeSeries, ForecastDataSamples<TValue> dataSamples);
        Task ExecuteDeferredObservedSampleSavingAsync(TimeSeriesBase timeSeries, CancellationToken cancellationToken = default);
        Task ExecuteDeferredForecastSampleSavingAsync(TimeSeriesBase timeSeries, Forecast forecast, CancellationToken cancellationToken = default);
    }
}
