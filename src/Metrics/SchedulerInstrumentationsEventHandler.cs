namespace FendaVia.Em2s.Metrics
{
    using System.Threading;
    using System.Threading.Tasks;
    using FendaVia.Em2s.Execution;
    using Lordetro.Em2s.Bus;

    /// <summary>
    /// Feeds the scheduler metrics from the task events of the internal bus.
    /// </summary>
    internal sealed class SchedulerInstrumentationsEventHandler : IInternalEventHandler<ITaskCompleted>, IInternalEventHandler<ITaskProgressUpdated>
    {
        private readonly SchedulerInstrumentations instrumentations;

        /// <summary>
        /// Creates the handler.
        /// </summary>
        /// <param name="instrumentations">The scheduler metrics.</param>
        public SchedulerInstrumentationsEventHandler(SchedulerInstrumentations instrumentations)
        {
            this.instrumentations = instrumentations;
        }

        /// <summary>
        /// Records the status and, when known, the duration of an ended task.
        /// </summary>
        public Task HandleAsync(IInternalEventReceptionContext<ITaskCompleted> context, CancellationToken cancellationToken = default)
        {
            this.instrumentations.SetTaskStatus(context.Event.Name, context.Event.Status);
            if (context.Event.Duration.HasValue)
            {
                this.instrumentations.SetTaskDuration(context.Event.Name, context.Event.Duration.Value.TotalMilliseconds);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Records the status and the progress, in percent, of a running task.
        /// </summary>
        public Task HandleAsync(IInternalEventReceptionContext<ITaskProgressUpdated> context, CancellationToken cancellationToken = default)
        {
            this.instrumentations.SetTaskStatus(context.Event.Name, context.Event.Status);
            this.instrumentations.SetTaskProgress(context.Event.Name, (double)context.Event.ProgressValue * 100);
            return Task.CompletedTask;
        }
    }
}
