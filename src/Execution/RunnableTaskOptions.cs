/*
 * Task options whose concurrency flag is fixed at construction and allowed by default. Each
 * instance gets a new unique id.
 */
namespace FendaVia.Em2s.Execution;

public class RunnableTaskOptions : TaskOptionsBase
{
    public RunnableTaskOptions(bool allowConcurrentExecutionInternal = true)
    {
        AllowConcurrentExecutionInternal = allowConcurrentExecutionInternal;
        UniqueId = Guid.NewGuid();
    }

    internal override bool AllowConcurrentExecutionInternal { get; }
}
