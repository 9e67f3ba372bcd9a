using Lordetro.Em2s.Bus;
using System;
using System.Collections.Generic;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Represents internal notification data about a task state.
    /// </summary>
    /// <remarks>
    /// There might be several instances of data structures implementing this interface for a same task instance. An internal  implementation may dispatch several instances of this interface and this implementation would dispatch a new state for each method invoked.
    /// </remarks>
    public interface ITaskInternalEvent : IBaseTaskEvent
    {
        /// <summary>
        /// Id is an int, while TaskId in the base interface is a Guid.
        /// </summary>
        int Id { get; }
        string Name { get; }
        DateTime StartTime { get; }
        TaskInstanceStatus Status { get; }
        /// <summary>
        /// Progress at the moment this event was created.
        /// </summary>
        decimal ProgressValue { get; }
        /// <summary>
        /// Log lines included in this event.
        /// </summary>
        IReadOnlyCollection<string> Logs { get; }
    }
}
