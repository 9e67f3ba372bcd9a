/*
 * Holds sample saves that have been asked for but not yet run, and runs them later on demand.
 * Observed samples are grouped by series; forecast samples are grouped by series and forecast
 * time. The Queue methods wrap each save in a delegate and append it to the group's queue. The
 * Execute methods take a group's whole queue out and run it in order. A failed save is logged and
 * skipped. On cancellation, the unrun saves go back ahead of any queued since. The two
 * dictionaries are the only shared state, and they are concurrent collections.
 */
using System.Collections.Concurrent;

using Microsoft.Extensions.Logging;

using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;


namespace FendaVia.Em2s.Execution
{
    internal class DeferredSamplesSavingService : IDeferredSamplesSavingService
    {
        private readonly ILogger<DeferredSamplesSavingService> logger;

        /// <summary>
        /// Pending observed saves keyed by series Id. Each queue holds the save delegates in the
        /// order they were queued.
        /// </summary>
        private readonly
            ConcurrentDictionary<Guid, ConcurrentQueue<Func<CancellationToken, Task>>>
            observedSamplesToSaveByTimeSeriesId = new
                ConcurrentDictionary<Guid, ConcurrentQueue<Func<CancellationToken, Task>>>();

        /// <summary>
        /// Pending forecast saves keyed by series and forecast time. One series can have a separate
        /// queue for each forecast, and each queue runs on its own.
        /// </summary>
        private readonly ConcurrentDictionary<ForecastTimeSeriesId, ConcurrentQueue<Func<CancellationToken, Task>>>
            forecastSamplesToSaveByTimeSeriesId = new
                ConcurrentDictionary<ForecastTimeSeriesId, ConcurrentQueue<Func<CancellationToken, Task>>>();

        public DeferredSamplesSavingService(ILogger<DeferredSamplesSavingService> logger)
        {
            this.logger = logger;
        }

        public void QueueDeferredObservedSamplesSaving<TValue>(TimeSeriesBase<TValue> timeSeries,
            IReadOnlyCollection<DataSample<TValue>> dataSamples)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.IsNotNull(dataSamples, nameof(dataSamples));

            // An empty batch returns before any dictionary work, so it never creates an empty
            // queue entry.
            if (dataSamples.Count < 1)
            {
                return;
            }

            // Nothing is written here. The delegate runs only when
            // ExecuteDeferredObservedSampleSavingAsync is called for this series, and it gets that
            // call's cancellation token.
            Func<CancellationToken, Task> saveAction = ct => timeSeries.SaveDataSamplesAsync(dataSamples, ct);

            // The first save for an Id starts a new queue for it. Later saves are enqueued onto
            // the existing queue, so batches run in the order they were queued.
            observedSamplesToSaveByTimeSeriesId.AddOrUpdate(timeSeries.Id,
                new ConcurrentQueue<Func<CancellationToken, Task>>(saveAction.AsEnumerable()),
                (_, deferredActions) =>
                {
                    deferredActions.Enqueue(saveAction);
                    return deferredActions;
                });
        }

        public void QueueDeferredForecastSamplesSaving<TValue>(TimeSeriesBase<TValue> timeSeries,
            ForecastDataSamples<TValue> dataSamples)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.IsNotNull(dataSamples, nameof(dataSamples));

            if (dataSamples.DataSamples.Count < 1)
            {
                return;
            }

            Func<CancellationToken, Task> saveAction = ct => timeSeries.SaveForecastDataSamplesAsync(dataSamples, ct);

            // The key is built from the series Id and dataSamples.Forecast. It must match the key
            // that ExecuteDeferredForecastSampleSavingAsync builds from the same series and
            // forecast.
            forecastSamplesToSaveByTimeSeriesId.AddOrUpdate(
                new ForecastTimeSeriesId(timeSeries.Id, dataSamples.Forecast),
                new ConcurrentQueue<Func<CancellationToken, Task>>(saveAction.AsEnumerable()),
                (_, deferredActions) =>
                {
                    deferredActions.Enqueue(saveAction);
                    return deferredActions;
                });
        }

        public async Task ExecuteDeferredObservedSampleSavingAsync(TimeSeriesBase timeSeries,
            CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

            await InternalExecuteDeferredSavingAsync(observedSamplesToSaveByTimeSeriesId, timeSeries.Id, timeSeries,
                cancellationToken);
        }

        public async Task ExecuteDeferredForecastSampleSavingAsync(TimeSeriesBase timeSeries,
            Forecast forecast,
            CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

            // Only the queue for this forecast's time is run. Pending observed saves and other
            // forecasts of the same series stay queued.
            await InternalExecuteDeferredSavingAsync(forecastSamplesToSaveByTimeSeriesId,
                new ForecastTimeSeriesId(timeSeries.Id, forecast),
                timeSeries, cancellationToken);
        }

        private async Task InternalExecuteDeferredSavingAsync<TTimeSeriesId>(
            ConcurrentDictionary<TTimeSeriesId, ConcurrentQueue<Func<CancellationToken, Task>>>
                deferredActionsByTimeSeriesId,
            TTimeSeriesId timeSeriesId, TimeSeriesBase timeSeries, CancellationToken cancellationToken = default)
        {
            // Removing the whole queue makes this call its only owner. Saves queued while it runs
            // go into a fresh queue and wait for the next call. If nothing is queued, the method
            // returns at once.
            if (!deferredActionsByTimeSeriesId.TryRemove(timeSeriesId, out var deferredActions))
            {
                return;
            }

            // The action is peeked before it runs and dequeued only after it finishes. If it is
            // cancelled, it is still at the head of the queue that gets requeued.
            while (deferredActions.TryPeek(out var saveAsync))
            {
                // A failing save is logged and skipped so the rest of the queue still runs. A
                // cancelled one and the actions after it are put back ahead of any queued since,
                // and the cancellation is passed to the caller.
                try
                {
                    await saveAsync(cancellationToken);
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                    RequeueUnsaved(deferredActionsByTimeSeriesId, timeSeriesId, deferredActions);
                    throw;
                }
                catch (Exception ex)
                {
                    logger.LogError(
                        ex,
                        "Failure of execution of deferred saving for {TimeSeries} ({TimeSeriesId})",
                        timeSeries.GetFullName(),
                        timeSeries.Id);
                }

                // This runs after a success and after a logged failure, so each action runs at
                // most once per call unless it was cancelled.
                deferredActions.TryDequeue(out _);
            }
        }

        private static void RequeueUnsaved<TTimeSeriesId>(
            ConcurrentDictionary<TTimeSeriesId, ConcurrentQueue<Func<CancellationToken, Task>>>
                deferredActionsByTimeSeriesId,
            TTimeSeriesId timeSeriesId, ConcurrentQueue<Func<CancellationToken, Task>> unsaved)
        {
            // With no new queue under the key, the unsaved queue goes back as it is. Otherwise a
            // merged queue replaces the new one, with the unsaved actions first. Example: unsaved
            // [A, B] and queued later [C] give [A, B, C].
            deferredActionsByTimeSeriesId.AddOrUpdate(timeSeriesId, unsaved,
                (_, queuedLater) => new ConcurrentQueue<Func<CancellationToken, Task>>(unsaved.Concat(queuedLater)));
        }

        /// <summary>
        /// Dictionary key that compares equal when both the series Id and the forecast time match.
        /// </summary>
        private sealed class ForecastTimeSeriesId : IEquatable<ForecastTimeSeriesId>
        {
            public ForecastTimeSeriesId(Guid timeSeriesId, Forecast forecast)
            {
                TimeSeriesId = timeSeriesId;
                // Only the forecast's Time is kept. Two Forecast objects with the same Time give
                // equal keys and share one queue.
                ForecastTime = forecast.Time;
            }

            private Guid TimeSeriesId { get; }

            private DateTime ForecastTime { get; }

            public bool Equals(ForecastTimeSeriesId other)
            {
                if (other is null)
                {
                    return false;
                }

                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                return TimeSeriesId.Equals(other.TimeSeriesId) && ForecastTime.Equals(other.ForecastTime);
            }

            public override bool Equals(object? obj)
            {
                if (obj is null)
                {
                    return false;
                }

                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                if (obj.GetType() != GetType())
                {
                    return false;
                }

                return Equals((ForecastTimeSeriesId)obj);
            }

            public override int GetHashCode()
            {
                // The hash uses the same two fields as Equals, so equal keys always land on the
                // same dictionary entry.
                return HashCode.Combine(TimeSeriesId, ForecastTime);
            }
        }
    }
}
