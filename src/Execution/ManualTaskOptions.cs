/*
 * Options for manually run tasks. The concurrency flag comes from the constructor argument, and
 * each instance gets a new unique id.
 */
namespace FendaVia.Em2s.Execution;

public class ManualTaskOptions : RunnableTaskOptions
{
    public ManualTaskOptions(bool allowConcurrentExecutionInternal = true) : base(true)
    {
        AllowConcurrentExecutionInternal = allowConcurrentExecutionInternal;
        UniqueId = Guid.NewGuid();
    }

    internal override bool AllowConcurrentExecutionInternal { get; }
}
