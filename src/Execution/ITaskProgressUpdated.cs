using Lordetro.Em2s.Bus;
using System;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Represents an event telling that a task has progressed.
    /// </summary>
    public interface ITaskProgressUpdated : ITaskInternalEvent
    {
        /// <summary>
        /// Elapsed time so far; it may be null.
        /// </summary>
        TimeSpan? Duration { get; }
    }
}
