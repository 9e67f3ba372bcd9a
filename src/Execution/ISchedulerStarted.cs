using Lordetro.Em2s.Bus;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Represents an event telling that the scheduler has started.
    /// </summary>
    public interface ISchedulerStarted : IInternalEvent
    {
    }
}
