/*
 * Completion event for a task instance. It adds the instance's end time and duration, read at
 * construction, to the shared event fields.
 */
namespace FendaVia.Em2s.Execution;

internal class TaskCompleted : TaskInternalEvent, ITaskCompleted
{
    public TaskCompleted(ITaskInstance taskInstance) : base(taskInstance)
    {
        EndTime = taskInstance.EndTime;
        Duration = taskInstance.Duration;
    }
    public DateTime? EndTime { get; }

    public TimeSpan? Duration { get; }
}
