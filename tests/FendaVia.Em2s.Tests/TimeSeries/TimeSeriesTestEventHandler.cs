using System.Collections.Concurrent;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Bus;

namespace FendaVia.Em2s.Tests.TimeSeries
{
    /// <summary>
    /// A handler of the saved and deleted sample events, as a module would register one: it keeps what it receives.
    /// </summary>
    internal sealed class TimeSeriesTestEventHandler : IInternalEventHandler<IScalarTimeSeriesDataSamplesSaved>, IInternalEventHandler<IScalarTimeSeriesDataSampleDeleted>
    {
        public BlockingCollection<IInternalEvent> Received { get; } = new();

        public Task HandleAsync(IInternalEventReceptionContext<IScalarTimeSeriesDataSamplesSaved> context, CancellationToken cancellationToken = default)
        {
            Received.Add(context.Event, cancellationToken);
            return Task.CompletedTask;
        }

        public Task HandleAsync(IInternalEventReceptionContext<IScalarTimeSeriesDataSampleDeleted> context, CancellationToken cancellationToken = default)
        {
            Received.Add(context.Event, cancellationToken);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Waits (five seconds at most) for the first received event of the type that matches.
        /// </summary>
        public TEvent WaitFor<TEvent>(Func<TEvent, bool> match)
        {
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            while (true)
            {
                if (Received.Take(timeout.Token) is TEvent received && match(received))
                {
                    return received;
                }
            }
        }
    }
}
