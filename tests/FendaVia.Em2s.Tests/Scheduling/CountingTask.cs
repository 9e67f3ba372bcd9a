using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Tests.Scheduling
{
    /// <summary>
    /// A task entity of the configuration that counts its runs.
    /// </summary>
    public class CountingTask : TaskBase
    {
        private int runs;

        public int Runs => runs;

        protected override Task OnExecuteAsync(ITaskExecutionContext context)
        {
            Interlocked.Increment(ref runs);
            return Task.CompletedTask;
        }
    }
}
