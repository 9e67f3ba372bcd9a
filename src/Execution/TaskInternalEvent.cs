/*
 * Snapshot of a task instance's state used by the task events. The constructor copies the instance
 * id, the task's unique id, name and metadata, the start time, status, progress and log messages.
 */
using System.Collections.Generic;

namespace FendaVia.Em2s.Execution;

internal class TaskInternalEvent : ITaskInternalEvent
{
    public TaskInternalEvent(ITaskInstance taskInstance)
    {
        Id = taskInstance.Id;
        TaskId = taskInstance.Task.UniqueId;
        Name = taskInstance.Task.Name;
        StartTime = taskInstance.StartTime;
        Status = taskInstance.Status;
        ProgressValue = taskInstance.ProgressionValue;
        Metadata = taskInstance.Task.MetadataAttributes;
        // Only each entry's message text is kept, in a new array, so entries logged later do not
        // appear in this event.
        Logs = taskInstance.Log.Select(l => l.Message).ToArray();
    }

    public int Id { get; }

    public Guid TaskId { get; }

    public string Name { get; }

    public DateTime StartTime { get; }

    public TaskInstanceStatus Status { get; }

    public decimal ProgressValue { get; }

    public Dictionary<string, TaskMetaDataAttribute> Metadata { get; }

    public IReadOnlyCollection<string> Logs { get; }
}
