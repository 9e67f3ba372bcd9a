/*
 * One disposable run of a task definition, identified by an int id. It exposes a start time,
 * nullable end time and duration, a progression value, log entries, a status and an execution
 * context. It can be canceled, or waited on with a timeout that can optionally ignore progress
 * events.
 */
using System;
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.Execution
{
    public interface ITaskInstance : IDisposable
    {
        TaskDefinition Task { get; }
        int Id { get; }

        DateTime StartTime { get; }
        DateTime? EndTime { get; }
        TimeSpan? Duration { get; }

        decimal ProgressionValue { get; }
        ReadOnlyCollection<TaskInstanceLogEntry> Log { get; }
        TaskInstanceStatus Status { get; }
        IExecutionContext ExecutionContext { get; }

        void Cancel();
        void Wait(TimeSpan timeout, bool ignoreProgressEvent = false);
    }
}
