/*
 * Progress event that adds the instance's duration, read at construction, to the shared event
 * fields.
 */
namespace FendaVia.Em2s.Execution;

internal class TaskProgressUpdated : TaskInternalEvent, ITaskProgressUpdated
{
    public TaskProgressUpdated(ITaskInstance taskInstance) : base(taskInstance)
    {
        Duration = taskInstance.Duration;
    }

    public TimeSpan? Duration { get; }
}
