/*
 * Creates a task instance for a definition with an id, start time and context.
 */
using System;

namespace FendaVia.Em2s.Execution
{
    public interface ITaskInstanceFactory
    {
        ITaskInstance CreateInstance(IExecutionContext context, TaskDefinition taskDefinition, int id, DateTime startTime);
    }
}
