using System.Threading;
using System.Threading.Tasks;

namespace Lordetro.Em2s.Bus
{
    /// <summary>
    /// Hands events to the handlers registered for them in the same process.
    /// </summary>
    public interface IInternalEventBus
    {
        /// <summary>
        /// Publishes an event: its handlers run in the background.
        /// </summary>
        /// <typeparam name="TEvent">The type of the event.</typeparam>
        /// <param name="event">The event.</param>
        /// <param name="cancellationToken">The cancellation token given to the handlers.</param>
        /// <returns>A task that ends once the handlers are started.</returns>
        Task PublishAsync<TEvent>(TEvent @event, CancellationToken cancellationToken = default)
            where TEvent : IInternalEvent;

        /// <summary>
        /// Publishes an event and waits for its handlers.
        /// </summary>
        /// <typeparam name="TEvent">The type of the event.</typeparam>
        /// <param name="event">The event.</param>
        /// <param name="cancellationToken">The cancellation token given to the handlers.</param>
        /// <returns>A task that ends when every handler has ended.</returns>
        Task PublishAndWaitAsync<TEvent>(TEvent @event, CancellationToken cancellationToken = default)
            where TEvent : IInternalEvent;
    }
}
