using FendaVia.Em2s.Execution;
using Lordetro.Em2s.Bus;

namespace FendaVia.Em2s.Host
{
    /// <summary>
    /// Prints each task run that ends, from the task events of the internal bus.
    /// </summary>
    internal sealed class TaskRunPrinter : IInternalEventHandler<ITaskCompleted>
    {
        private readonly TextWriter output;

        /// <summary>
        /// Creates the printer.
        /// </summary>
        /// <param name="output">Where to print.</param>
        public TaskRunPrinter(TextWriter output)
        {
            this.output = output;
        }

        /// <summary>
        /// Prints the task's name, status and duration, and its log when it did not complete.
        /// </summary>
        public Task HandleAsync(IInternalEventReceptionContext<ITaskCompleted> context, CancellationToken cancellationToken = default)
        {
            this.output.WriteLine($"Task \"{context.Event.Name}\" {context.Event.Status} in {context.Event.Duration?.TotalMilliseconds:N0} ms.");
            if (context.Event.Status != TaskInstanceStatus.Completed)
            {
                foreach (var log in context.Event.Logs)
                {
                    this.output.WriteLine("  " + log);
                }
            }

            return Task.CompletedTask;
        }
    }
}
