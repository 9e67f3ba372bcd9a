using Lordetro.Em2s.Bus;
using System;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Represents an event telling that a task has been scheduled.
    /// </summary>
    public interface ITaskScheduled : IBaseTaskEvent
    {
        /// <summary>
        /// When the task will run next.
        /// </summary>
        DateTime NextScheduledDate { get; }
    }
}
