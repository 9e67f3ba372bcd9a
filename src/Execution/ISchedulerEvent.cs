namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Represents a named event notified to the scheduler through <see cref="IScheduler.NotifyEvent(ISchedulerEvent)"/>.
    /// </summary>
    public interface ISchedulerEvent
    {
    }
}
