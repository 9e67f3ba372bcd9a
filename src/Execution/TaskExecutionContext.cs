/*
 * Bundles what a running workflow receives: the execution context, a progress sink, a cancellation
 * token and metadata. Application, EntityStore and TimeService are read through the wrapped
 * execution context on each access. The second constructor reuses an existing context's parts with
 * a different token.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading;

namespace FendaVia.Em2s.Execution
{
    internal sealed class TaskExecutionContext : ITaskExecutionContext
    {
        public TaskExecutionContext(IExecutionContext executionContext, IProgress progress, CancellationToken cancellationToken, IReadOnlyDictionary<string, TaskMetaDataAttribute> metadataAttributes = null)
        {
            ValidationHelper.IsNotNull(executionContext, nameof(executionContext));
            ValidationHelper.IsNotNull(progress, nameof(progress));

            ExecutionContext = executionContext;
            Progress = progress;
            // Missing metadata becomes an empty immutable dictionary, so MetadataAttributes is
            // never null.
            MetadataAttributes = metadataAttributes ?? ImmutableDictionary<string, TaskMetaDataAttribute>.Empty;
            CancellationToken = cancellationToken;
        }

        /// <summary>
        /// Only the token differs from the source context; the progress and metadata references are
        /// the same objects.
        /// </summary>
        public TaskExecutionContext(ITaskExecutionContext taskExecutionContext, CancellationToken cancellationToken)
            : this(taskExecutionContext.ExecutionContext, taskExecutionContext.Progress, cancellationToken, taskExecutionContext.MetadataAttributes)
        {
        }

        public IReadOnlyDictionary<string, TaskMetaDataAttribute> MetadataAttributes { get; }

        public IExecutionApplication Application { get { return ExecutionContext.Application; } }

        public CancellationToken CancellationToken { get; }

        public IProgress Progress { get; }

        public IEntityStore EntityStore { get { return ExecutionContext.EntityStore; } }

        public IExecutionContext ExecutionContext { get; }

        public ITimeService TimeService { get { return ExecutionContext.TimeService; } }

        public object TryGetService(Type serviceType)
        {
            // Service lookups go to the application, not to the wrapped execution context.
            return Application.TryGetService(serviceType);
        }
    }
}
