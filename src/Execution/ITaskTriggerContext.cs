/*
 * Given to a trigger for one task, whose QueueTask queues it with an optional next date.
 */
using System;

namespace FendaVia.Em2s.Execution
{
    public interface ITaskTriggerContext : IServiceProvider
    {
        TaskDefinition Task { get; }

        void QueueTask(DateTime? nextScheduleDate = null);
    }
}
