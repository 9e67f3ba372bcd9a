/*
 * Synchronous task body, run with a task execution context.
 */
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Execution
{
    public interface ITaskWorkflow
    {
        void Execute(ITaskExecutionContext context);
    }
}
