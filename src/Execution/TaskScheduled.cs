/*
 * Event for a task definition's next planned run. It carries the task's unique id, its metadata
 * and the next scheduled date passed in by the caller.
 */
namespace FendaVia.Em2s.Execution;

public class TaskScheduled : ITaskScheduled
{
    public TaskScheduled(TaskDefinition taskDefinition, DateTime nextScheduledDate)
    {
        TaskId = taskDefinition.UniqueId;
        Metadata = taskDefinition.MetadataAttributes;
        NextScheduledDate = nextScheduledDate;
    }

    public Guid TaskId { get; }

    public Dictionary<string, TaskMetaDataAttribute> Metadata { get; }

    public DateTime NextScheduledDate { get; }
}
