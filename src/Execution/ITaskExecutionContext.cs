/*
 * Context passed to a running task workflow. It exposes the application, execution context, time
 * service, progress, cancellation token and entity store, plus the task's metadata attributes by
 * name as a read-only dictionary.
 */
using System.Collections.Generic;
using System.Threading;

namespace FendaVia.Em2s.Execution
{
    public interface ITaskExecutionContext : IServiceProvider
    {
        IExecutionApplication Application { get; }
        IExecutionContext ExecutionContext { get; }
        ITimeService TimeService { get; }
        IProgress Progress { get; }
        CancellationToken CancellationToken { get; }
        IEntityStore EntityStore { get; }

        IReadOnlyDictionary<string, TaskMetaDataAttribute> MetadataAttributes { get; }
    }
}
