namespace Lordetro.Em2s.Bus
{
    /// <summary>
    /// What a handler receives from the internal event bus.
    /// </summary>
    /// <typeparam name="TEvent">The type of the event.</typeparam>
    public interface IInternalEventReceptionContext<out TEvent>
        where TEvent : IInternalEvent
    {
        /// <summary>
        /// Gets the event.
        /// </summary>
        TEvent Event { get; }
    }
}
