/*
 * Context passed to file readers and line parsers during acquisition, also usable as a service
 * provider. It exposes the application, entity store, execution context and repository, time
 * service, progress and cancellation token. Warnings and errors are reported as format strings
 * with arguments.
 */
using System;
using System.Threading;

namespace FendaVia.Em2s.Execution
{
    public interface IAcquisitionContextBase : IServiceProvider
    {
        IExecutionApplication Application { get; }
        CancellationToken CancellationToken { get; }
        IEntityStore EntityStore { get; }
        IExecutionContext ExecutionContext { get; }
        IExecutionRepository ExecutionRepository { get; }
        ITimeService TimeService { get; }
        IProgress Progress { get; }
        void ReportWarning(string message, params object[] args);
        void ReportError(string message, params object[] args);
    }
}
