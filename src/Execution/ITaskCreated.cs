namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Represents an event telling that a task instance has been created.
    /// </summary>
    public interface ITaskCreated : ITaskInternalEvent
    {
    }
}
