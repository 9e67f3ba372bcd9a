namespace Lordetro.Em2s.Bus
{
    /// <summary>
    /// An event published on the internal event bus.
    /// </summary>
    public interface IInternalEvent
    {
    }
}
