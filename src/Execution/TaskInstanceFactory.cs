/*
 * Default instance factory. Constructing a TaskInstance also registers it with the scheduler and
 * starts its thread.
 */
using System;

namespace FendaVia.Em2s.Execution
{
    public class TaskInstanceFactory : ITaskInstanceFactory
    {
        public ITaskInstance CreateInstance(IExecutionContext context, TaskDefinition taskDefinition, int id, DateTime startTime)
        {
            return new TaskInstance(context, taskDefinition, id, startTime);
        }
    }
}
