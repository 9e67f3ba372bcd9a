/*
 * Creation event carrying only the shared fields taken from a task instance.
 */
namespace FendaVia.Em2s.Execution;

internal class TaskCreated : TaskInternalEvent, ITaskCreated
{
    public TaskCreated(ITaskInstance taskInstance) : base(taskInstance)
    {
    }
}
