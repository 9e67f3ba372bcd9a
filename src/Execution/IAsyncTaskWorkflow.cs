/*
 * Asynchronous form of a task workflow, run with a task execution context.
 */
using FendaVia.Em2s.Execution;
using System.Threading.Tasks;

namespace FendaVia.Em2s.Execution
{
    public interface IAsyncTaskWorkflow
    {
        Task ExecuteAsync(ITaskExecutionContext context);
    }
}
