using Lordetro.Em2s.Bus;
using System;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Represents an event telling that a task has been completed.
    /// </summary>
    public interface ITaskCompleted : ITaskInternalEvent
    {
        /// <summary>
        /// EndTime and Duration are nullable.
        /// </summary>
        DateTime? EndTime { get; }
        TimeSpan? Duration { get; }
    }
}
