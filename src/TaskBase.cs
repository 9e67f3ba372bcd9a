/*
 * Wraps a task's OnExecuteAsync with a logging scope, an optional timeout, timing, and logging
 * plus progress reporting of start, end, cancellation and failure. Every exception is rethrown
 * after it is reported. Execute blocks on ExecuteAsync through AsyncHelper. When Timeout is zero
 * the caller's context is passed through unchanged; otherwise OnExecuteAsync receives a decorated
 * context whose token is linked to the caller's and is also cancelled after Timeout.
 */
using System.Diagnostics;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.DataAnnotations;
using FendaVia.Em2s.Execution;
using Microsoft.Extensions.Logging;

namespace FendaVia.Em2s
{
    /// <summary>
    ///   Base class for task definitions.
    /// </summary>
    [DataContract(Name = "TaskBase", Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public abstract class TaskBase : EntityBase, ITaskWorkflow
    {
        #region Properties

        /// <summary>
        ///   Gets or sets the maximum amount of time that the task can run before timeout.
        /// </summary>
        /// <returns>
        ///   The timespan that represents the maximum amount of time that task can before timeout. <see cref="TimeSpan.Zero"/> means no limit.
        /// </returns>
        [DataMember(Name = "Timeout")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Timeout))]
        [PositiveTimeSpan]
        public TimeSpan Timeout { get; set; }

        /// <summary>
        ///   Gets or sets the scheduler configuration.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Scheduler))]
        public SchedulerConfiguration Scheduler { get; set; }

        #endregion

        #region Methods
    
        /// <summary>
        ///   Executes the task synchronously.
        /// </summary>
        public void Execute(ITaskExecutionContext context)
        {
            // Blocks the calling thread until ExecuteAsync finishes, and its exceptions are
            // rethrown here.
            AsyncHelper.RunSynchronously(() => ExecuteAsync(context));
        }

        /// <summary>
        ///   Executes the task asynchronously.
        /// </summary>
        public async Task ExecuteAsync(ITaskExecutionContext context)
        {
            // A null context is rejected before any service lookup or logging takes place.
            ValidationHelper.IsNotNull(context, nameof(ITaskExecutionContext));
            ILoggerFactory factory = context.GetService<ILoggerFactory>();
            // The logger category comes from the runtime type, so log entries carry the concrete
            // task class.
            ILogger logger = factory.CreateLogger(GetType());
            using IDisposable loggingScope = logger.BeginScope(new Dictionary<string, object>()
            {
                ["TaskName"] = Name!,
                ["TaskId"] = Id,
                ["TaskMnemonic"] = Mnemonic!
            });

            // Starts as the caller's context and is replaced only when a timeout is set.
            ITaskExecutionContext decoratedContext = context;

            using CancellationTokenSource tokenSourceWithTimeout = CancellationTokenSource.CreateLinkedTokenSource(context.CancellationToken);
            // TimeSpan.Zero means no limit. With Timeout set to 30 s, the linked token cancels
            // after 30 s or when the caller's token cancels, whichever comes first.
            if (Timeout != TimeSpan.Zero)
            {
                tokenSourceWithTimeout.CancelAfter(Timeout);
                // OnExecuteAsync sees the timeout only through this decorated context's token.
                decoratedContext = new TaskExecutionContext(context, tokenSourceWithTimeout.Token);
            }

            // Started before the try block, so the durations logged on success, cancellation and
            // failure all span OnExecuteAsync.
            var stopwatch = Stopwatch.StartNew();
            
            try
            {
                logger.LogInformation("Executing task {TaskName} (ID={TaskId} / Mnemonic={TaskMnemonic} / Timeout={TaskTimeout:N0} s).", Name!, Id, Mnemonic!, Timeout.TotalSeconds);
                await OnExecuteAsync(decoratedContext);
                logger.LogInformation("The task {TaskName} (ID={TaskId} / Mnemonic={TaskMnemonic} / Timeout={TaskTimeout:N0} s) ended. Duration = {TaskDuration:N0} ms", Name!, Id, Mnemonic!, Timeout.TotalSeconds, stopwatch.ElapsedMilliseconds);
            }
            catch (OperationCanceledException ex)
            {
                // A timeout is reported only when the linked token is cancelled while the caller's
                // token is not. A cancellation that comes from the caller, or one with neither
                // token set, gets no suffix.
                string timeoutMessage =
                    tokenSourceWithTimeout.Token.IsCancellationRequested && !context.CancellationToken.IsCancellationRequested
                        ? " due to timeout"
                        : string.Empty;
                // Progress is reported on the caller's context even when a decorated context was
                // used.
                context.Progress.Report($"The task {Name} (Mnemonic={Mnemonic}) has been cancelled after {stopwatch.ElapsedMilliseconds:N0} ms{timeoutMessage}.");
                context.Progress.Report(ex.Message);
                logger.LogWarning(ex, "The task {TaskName} (ID={TaskId} / Mnemonic={TaskMnemonic} / Timeout={TaskTimeout:N0} s) has been cancelled after {TaskDuration:N0} ms", Name!, Id, Mnemonic!, Timeout.TotalSeconds, stopwatch.ElapsedMilliseconds);
                // A bare throw rethrows the same exception with its stack trace kept.
                throw;
            }
            catch (Exception ex)
            {
                // The OperationCanceledException handler above comes first, so this one handles
                // only other failures.
                context.Progress.Report($"The task {Name} (Mnemonic={Mnemonic}) failed due to an unexpected error: {ex.Message}");
                logger.LogError(ex, "The task {TaskName} (ID={TaskId} / Mnemonic={TaskMnemonic} / Timeout={TaskTimeout:N0} s) failed due to an unexpected error after {TaskDuration:N0} ms.", Name!, Id, Mnemonic!, Timeout.TotalSeconds, stopwatch.ElapsedMilliseconds);
                throw;
            }
        }

        /// <summary>
        ///   See <see cref="ExecuteAsync(ITaskExecutionContext)"/>.
        /// </summary>
        protected abstract Task OnExecuteAsync(ITaskExecutionContext context);

        #endregion
    }
}
