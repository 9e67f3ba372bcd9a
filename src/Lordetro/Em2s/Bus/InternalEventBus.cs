using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Bus
{
    /// <summary>
    /// The in-process event bus: it hands each event to the <see cref="IInternalEventHandler{TEvent}"/> services.
    /// </summary>
    public sealed class InternalEventBus : IInternalEventBus
    {
        private readonly IServiceProvider serviceProvider;
        private readonly object sync = new object();

        /// <summary>
        /// The handing on of the last event published without waiting.
        /// </summary>
        private Task last = Task.CompletedTask;

        /// <summary>
        /// Creates the bus.
        /// </summary>
        /// <param name="serviceProvider">The services holding the handlers.</param>
        public InternalEventBus(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Hands the event on away from the publisher's thread, after the events published before it
        /// (a handler, such as an Rx subject's, receives them one at a time, in their order).
        /// </summary>
        public Task PublishAsync<TEvent>(TEvent @event, CancellationToken cancellationToken = default)
            where TEvent : IInternalEvent
        {
            lock (this.sync)
            {
                this.last = this.last.ContinueWith(_ => this.PublishAndWaitAsync(@event, cancellationToken), cancellationToken, TaskContinuationOptions.None, TaskScheduler.Default).Unwrap();
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task PublishAndWaitAsync<TEvent>(TEvent @event, CancellationToken cancellationToken = default)
            where TEvent : IInternalEvent
        {
            var context = new ReceptionContext<TEvent>(@event);
            return Task.WhenAll(this.serviceProvider.GetServices<IInternalEventHandler<TEvent>>()
                .Select(handler => handler.HandleAsync(context, cancellationToken)));
        }

        private sealed record ReceptionContext<TEvent>(TEvent Event) : IInternalEventReceptionContext<TEvent>
            where TEvent : IInternalEvent;
    }
}
