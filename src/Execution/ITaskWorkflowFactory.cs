/*
 * Creates a task workflow from a creation context.
 */
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Execution
{
    public interface ITaskWorkflowFactory
    {
        ITaskWorkflow Create(ITaskWorkflowCreationContext context);
    }
}
