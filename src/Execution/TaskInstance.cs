/*
 * Runs one instance of a task definition on its own dedicated thread, which the constructor starts
 * after registering the instance with the scheduler. Run applies the options' culture and
 * principal, then executes the workflow with a TaskExecutionContext whose progress sink is the
 * nested ProgressTaskInstance; afterwards it records the status, the end time and any failure in
 * the log. Two wait handles connect the threads: progress reports signal an auto-reset event, the
 * end of Run signals a manual-reset event, and Wait blocks on them. Cancel requests a stop through
 * a cancellation token, and Dispose joins the thread before releasing the handles.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lordetro.Em2s.Bus;

namespace FendaVia.Em2s.Execution
{
    public sealed class TaskInstance : ITaskInstance
    {
        private readonly IExecutionContext executionContext;
        private readonly TaskDefinition task;
        private readonly int id;
        private readonly DateTime startTime;
        private DateTime? endTime;
        private readonly ProgressTaskInstance progress;
        private readonly IList<TaskInstanceLogEntry> logEntries;
        private readonly WaitHandle[] events;

        private readonly IInternalEventBus eventBus;

        private Thread thread;

        private ManualResetEvent endTaskEvent;
        private AutoResetEvent progressEvent;

        /// <summary>
        /// Both stamps use the local clock and are only compared with each other: Wait returns
        /// immediately while the last progress report is newer than the last wait.
        /// </summary>
        private DateTime lastProgressEventChanges;
        private DateTime lastWaitQuery;

        private CancellationTokenSource cancellationTokenSource;
        private TaskInstanceStatus status;

        internal TaskInstance(IExecutionContext executionContext, TaskDefinition task, int id, DateTime startTime)
        {
            ValidationHelper.IsNotNull(task, nameof(task));
            ValidationHelper.IsValidId(id, nameof(id));
            ValidationHelper.IsUtcDateTime(startTime, nameof(startTime));

            this.executionContext = executionContext;
            this.task = task;
            this.id = id;
            this.startTime = startTime;
            this.cancellationTokenSource = new CancellationTokenSource();

            this.endTaskEvent = new ManualResetEvent(false);
            this.progressEvent = new AutoResetEvent(false);
            this.events = new EventWaitHandle[2] { endTaskEvent, progressEvent };
            this.eventBus = ExecutionContext.GetService<IInternalEventBus>();

            // The two stamps start equal, so the first Wait does not treat construction as a
            // progress report.
            lastProgressEventChanges = DateTime.Now;
            lastWaitQuery = lastProgressEventChanges;

            progress = new ProgressTaskInstance(this);

            logEntries = new List<TaskInstanceLogEntry>();

            thread = new Thread(new ThreadStart(Run));
            thread.Name = this.task.Name;
            // This is a numeric cast, so each TaskPriority maps to the ThreadPriority with the
            // same integer value.
            thread.Priority = (ThreadPriority)this.task.Options.Priority;
            // Registration happens before Start, so the scheduler knows about the instance before
            // Run can finish and call OnEndTaskInstance.
            this.task.Scheduler.AddInstance(this);

            thread.Start();
            ExecutionApplicationTrace.Source.TraceVerbose(SchedulerResources.StartingTask, this.task.Name);
        }

        public TaskDefinition Task { get { return task; } }

        public int Id { get { return id; } }

        public DateTime StartTime { get { return startTime; } }

        public DateTime? EndTime { get { return endTime; } }

        public TimeSpan? Duration
        {
            get
            {
                var currentEndTime = endTime;
                var currentStartTime = startTime;
                // Both values are read once into locals. The result is null until Run's finally
                // block stamps the end time; for example, a start of 10:00:00 and an end of
                // 10:00:05 give five seconds.
                return currentEndTime.HasValue ? (currentEndTime.Value - currentStartTime) : null;
            }
        }

        public decimal ProgressionValue { get { return progress.Value; } }

        public ReadOnlyCollection<TaskInstanceLogEntry> Log
        {
            get
            {
                lock (logEntries)
                {
                    return logEntries.ToArray().ToReadOnlyCollection();
                }
            }
        }

        public TaskInstanceStatus Status
        {
            get
            {
                return status;
            }
        }

        public IExecutionContext ExecutionContext { get { return executionContext; } }

        public void Dispose()
        {
            // Join runs first because it blocks until Run has returned, including its
            // endTaskEvent.Set, so the handles below are not disposed while Run still uses them.
            if (thread != null)
            {
                thread.Join();
                thread = null;
            }

            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Dispose();
                cancellationTokenSource = null;
            }

            if (endTaskEvent != null)
            {
                endTaskEvent.Dispose();
                endTaskEvent = null;
            }

            if (progressEvent != null)
            {
                progressEvent.Dispose();
                progressEvent = null;
            }
        }

        public void Cancel()
        {
            CheckObjectState();
            // This only requests cancellation. Run reports Canceled if the token is flagged when
            // the workflow returns, or if the workflow throws OperationCanceledException.
            cancellationTokenSource.Cancel();
        }

        public void Wait(TimeSpan timeout, bool ignoreProgressEvent = false)
        {
            // Zero and negative timeouts are rejected; on a disposed instance, Wait returns
            // immediately.
            ValidationHelper.IsGreaterThan(timeout, TimeSpan.Zero);

            if (thread == null)
            {
                return;
            }

            // on intercepte le cas de TimeSpan.MaxValue car on a des "plantages" e des TimeSpan de 25 jours  (toute valeur supérieure à 24,8 jours)
            if (timeout == TimeSpan.MaxValue)
            {
                timeout = Timeout.InfiniteTimeSpan;
            }

            // A report newer than the last wait is consumed without blocking, and the auto-reset
            // event is cleared so the same report does not also wake the next wait. For example, a
            // report at t1 after a wait at t0 makes this call return and sets lastWaitQuery to t1.
            if (!ignoreProgressEvent && (lastProgressEventChanges > lastWaitQuery))
            {
                lastWaitQuery = lastProgressEventChanges;
                progressEvent.Reset();
                return;
            }

            // With ignoreProgressEvent set, only the end-of-task handle is waited on. Because
            // endTaskEvent is manual-reset, every Wait after Run ends returns immediately.
            WaitHandle.WaitAny(this.events.Where(ev => !ignoreProgressEvent || (ev != this.progressEvent)).ToArray(), timeout);
            lastWaitQuery = DateTime.Now;
        }

        private void CheckObjectState()
        {
            if (thread == null)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        private void Run()
        {
            try
            {
                // The worker thread takes the culture and principal stored in the options, which
                // by default come from the thread that created those options.
                Thread.CurrentThread.CurrentCulture = task.Options.Culture;
                Thread.CurrentThread.CurrentUICulture = task.Options.UICulture;
                Thread.CurrentPrincipal = task.Options.PrincipalContext;

                var taskContextExecution = new TaskExecutionContext(ExecutionContext, progress, cancellationTokenSource.Token, Task.MetadataAttributes);

                eventBus.PublishAsync<ITaskCreated>(new TaskCreated(this));

                task.Workflow.Execute(taskContextExecution);

                // A workflow that returns normally after cancellation was requested counts as
                // Canceled; otherwise it counts as Completed.
                status = taskContextExecution.CancellationToken.IsCancellationRequested ? TaskInstanceStatus.Canceled : TaskInstanceStatus.Completed;
            }
            catch (OperationCanceledException )
            {
                ExecutionApplicationTrace.Source.TraceInformation($"The task {Task.Name} was canceled (an OperationCanceledException was thrown");
                status = TaskInstanceStatus.Canceled;
            }
            catch (Exception e)
            {
                ExecutionApplicationTrace.Source.TraceException(e, StringHelper.FormatCurrentUICulture(SchedulerResources.TaskFailure, Task.Name));
                logEntries.Add(new TaskInstanceLogEntry(e.Message));
                status = TaskInstanceStatus.Failed;
            }
            finally
            {
                endTime = DateTime.UtcNow;
                ExecutionApplicationTrace.Source.TraceVerbose(SchedulerResources.TaskEnded, task.Name);

                eventBus.PublishAsync<ITaskCompleted>(new TaskCompleted(this));

                try
                {
                    // An ObjectDisposedException from the scheduler is swallowed so that
                    // endTaskEvent is still set below.
                    task.Scheduler.OnEndTaskInstance(this);
                }
                catch (ObjectDisposedException)
                {
                }

                // The event is signalled last, after the status, end time and scheduler
                // notification, so a Wait that returns sees the final state.
                endTaskEvent.Set();
            }
        }

        /// <summary>
        /// Progress sink handed to the workflow; each report also logs, notifies and signals the
        /// owning instance, and any report after Dispose throws ObjectDisposedException.
        /// </summary>
        private sealed class ProgressTaskInstance : Progress
        {
            private readonly TaskInstance instance;

            public ProgressTaskInstance(TaskInstance instance)
            {
                ValidationHelper.IsNotNull(instance, nameof(instance));
                this.instance = instance;
            }

            public override void Report(decimal? value, string operation)
            {
                instance.CheckObjectState();
                base.Report(value, operation);

                if (operation != null)
                {
                    lock (instance.logEntries)
                    {
                        // A null operation updates the progress value only and adds no log entry.
                        instance.logEntries.Add(new TaskInstanceLogEntry(operation));
                    }
                }

                instance.task.Scheduler.NotifyState(instance?.Task?.Options?.OnReportAction, instance);
                instance.eventBus.PublishAsync<ITaskProgressUpdated>(new TaskProgressUpdated(instance));
                // The stamp is written before Set, so a waiter woken by the event finds a stamp
                // newer than its last wait.
                instance.lastProgressEventChanges = DateTime.Now;
                instance.progressEvent.Set();
            }
        }
    }
}
