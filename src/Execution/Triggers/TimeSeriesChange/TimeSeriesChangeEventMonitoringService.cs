namespace FendaVia.Em2s.Execution.Triggers.TimeSeriesChange
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Threading.Tasks;

    // Using Rx subjects instead of in house implementation
    internal class TimeSeriesChangeEventMonitoringService : ITimeSeriesChangeEventService, ITimeSeriesChangeEventPublisher, IDisposable
    {
        private readonly Subject<TimeSeriesChangeEvents> timeSeriesChangeEventsObservable;
        private readonly IObservable<TimeSeriesChangeEvents> publicObservable;
        private bool isDisposed;

        public TimeSeriesChangeEventMonitoringService()
        {
            this.timeSeriesChangeEventsObservable = new();
            this.publicObservable = this.timeSeriesChangeEventsObservable.AsObservable();
        }

        /// <summary>
        /// Subscribers get a wrapper that hides the Subject, so they cannot push events or complete
        /// the stream themselves.
        /// </summary>
        public IObservable<TimeSeriesChangeEvents> GetObservable() => this.publicObservable;

        /// <summary>
        /// After disposal, publishing silently does nothing and does not throw. OnNext runs
        /// subscribers synchronously on the caller's thread, so the returned task is already
        /// complete.
        /// </summary>
        public Task PublishAsync(TimeSeriesChangeEvents timeSeriesChangeEvents)
        {
            // Both flags are checked because the subject can be disposed even when this service's
            // own flag was never set.
            if (this.isDisposed || this.timeSeriesChangeEventsObservable.IsDisposed)
            {
                return Task.CompletedTask;
            }

            this.timeSeriesChangeEventsObservable.OnNext(timeSeriesChangeEvents);
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            if (this.isDisposed)
            {
                return;
            }

            // Subscribers receive OnError rather than OnCompleted, so they can tell that shutdown
            // ended the stream. Disposing the subject then drops all subscriptions.
            try
            {
                this.timeSeriesChangeEventsObservable.OnError(new ObjectDisposedException("The main time series change event observable has been disposed."));
                this.timeSeriesChangeEventsObservable.Dispose();
            }

            // Ignore any exception from disposing -> We need to dispose for all subscribers
            // Any subscriber that failed at disposing need to use the cancellation token in their tasks.
            // See documentation of TimeSeriesChangeTaskTrigger for an example.
            catch (Exception)
            {
            }

            // The flag is set even when OnError or Dispose threw, so a second Dispose call does
            // nothing.
            this.isDisposed = true;
        }
    }
}
