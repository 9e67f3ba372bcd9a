using System.Threading;
using System.Threading.Tasks;

namespace Lordetro.Em2s.Bus
{
    /// <summary>
    /// Handles the events of one type published on the internal event bus; registered as a service.
    /// </summary>
    /// <typeparam name="TEvent">The type of the event.</typeparam>
    public interface IInternalEventHandler<in TEvent>
        where TEvent : IInternalEvent
    {
        /// <summary>
        /// Handles an event.
        /// </summary>
        /// <param name="context">The event received.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The handling.</returns>
        Task HandleAsync(IInternalEventReceptionContext<TEvent> context, CancellationToken cancellationToken = default);
    }
}
