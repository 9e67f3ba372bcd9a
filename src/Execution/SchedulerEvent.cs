/*
 * Immutable named event for the scheduler's event notification path: the constructor checks the
 * name once for null, and Name then only reads it back.
 */
using System;

namespace FendaVia.Em2s.Execution
{
    [Obsolete("Do not use IScheduler.NotifyEvent() feature. Developers have to manage by themself the communication with the ITaskWorkflow instance execution")]
    public class SchedulerEvent : ISchedulerEvent
    {
        private readonly string name;

        [Obsolete("Do not use IScheduler.NotifyEvent() feature. Developers have to manage by themself the communication with the ITaskWorkflow instance execution")]
        public SchedulerEvent(string name)
        {
            // Only null is rejected here; the name is stored exactly as passed.
            ValidationHelper.IsNotNull(name, nameof(name));
            this.name = name;
        }

        [Obsolete("Do not use IScheduler.NotifyEvent() feature. Developers have to manage by themself the communication with the ITaskWorkflow instance execution")]
        public string Name { get { return name; } }
    }
}
