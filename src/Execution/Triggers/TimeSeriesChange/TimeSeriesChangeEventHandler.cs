/*
 * Relays time-series sample save and delete events from the internal bus to
 * ITimeSeriesChangeEventPublisher, publishing one TimeSeriesChangeEvents per bus event that lists
 * the ids of the affected time series. Both handlers publish nothing when no entry in the event
 * holds any samples.
 */
namespace FendaVia.Em2s.Execution.Triggers.TimeSeriesChange
{
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using FendaVia.Em2s.TimeSeries;
    using Lordetro.Em2s.Bus;

    internal class TimeSeriesChangeEventHandler : IInternalEventHandler<IScalarTimeSeriesDataSamplesSaved>, IInternalEventHandler<IScalarTimeSeriesDataSampleDeleted>
    {
        private readonly ITimeSeriesChangeEventPublisher timeSeriesChangeEventPublisher;

        public TimeSeriesChangeEventHandler(ITimeSeriesChangeEventPublisher timeSeriesChangeEventPublisher)
        {
            this.timeSeriesChangeEventPublisher = timeSeriesChangeEventPublisher;
        }

        public async Task HandleAsync(IInternalEventReceptionContext<IScalarTimeSeriesDataSamplesSaved> context, CancellationToken cancellationToken = default)
        {
            // Only notify if there are samples saved
            if (!context.Event.SavedDataSamples.Any(ts => ts.DataSamples.Count > 0))
            {
                // Reached when the saved list is empty or every entry has zero samples.
                return;
            }

            // All entries' ids are forwarded, including entries with no samples; for example,
            // entries with 0 and 3 samples publish both ids, in order and without removing
            // duplicates.
            await this.timeSeriesChangeEventPublisher.PublishAsync(new(context.Event.SavedDataSamples.Select(x => x.TimeSeriesId)));
        }

        public async Task HandleAsync(IInternalEventReceptionContext<IScalarTimeSeriesDataSampleDeleted> context, CancellationToken cancellationToken = default)
        {
            // Only notify if there are samples deleted
            if (!context.Event.DeletedDataSamples.Any(ts => ts.Count > 0))
            {
                // Same rule as for saves: an empty list or all-zero counts publishes nothing.
                return;
            }

            // Some are deleted, fire all time series id concerned
            await this.timeSeriesChangeEventPublisher.PublishAsync(new(context.Event.DeletedDataSamples.Select(x => x.TimeSeriesId)));
        }
    }
}
