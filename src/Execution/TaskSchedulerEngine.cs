[module: System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Supprimer le paramètre inutilisé", Justification = "<En attente>", Scope = "member", Target = "~M:FendaVia.Em2s.Execution.TaskSchedulerEngine.OnEventNotification(FendaVia.Em2s.Execution.ISchedulerEvent)")]

namespace FendaVia.Em2s.Execution
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    ///     This class is a compatibility helper used to merge Scheduler.
    ///     Definitively implementation will move in Scheduler class to improve code readability.
    /// </summary>
    [Obsolete("This class is used internally for compatibility reasons and will merge later in the Scheduler class")]
    internal sealed class TaskSchedulerEngine : SchedulerEngine
    {
        [Obsolete("This class is used internally for compatibility reasons and will merge later in the Scheduler class")]
        private readonly List<TaskDefinition> scheduledTasks;

        [Obsolete("This class is used internally for compatibility reasons and will merge later in the Scheduler class")]
        internal TaskSchedulerEngine() => this.scheduledTasks = new List<TaskDefinition>();

        [Obsolete("This class is used internally for compatibility reasons and will merge later in the Scheduler class")]
        protected override void OnEventNotification(ISchedulerEvent ev) { }

        [Obsolete("This class is used internally for compatibility reasons and will merge later in the Scheduler class")]
        protected override void OnStart(SchedulerStartupOptions options)
        {
            ValidationHelper.IsNotNull(options, nameof(options));

            // Triggers are started in the order tasks were scheduled, and each trigger of a task
            // gets its own context. The list is copied under the lock that OnScheduleTask
            // takes, so tasks added while starting are not started here.
            foreach (var scheduledTask in this.GetScheduledTasks())
            {
                foreach (var taskTrigger in scheduledTask.Triggers)
                {
                    // A new context is built for every trigger, but all contexts of one task queue
                    // the same TaskDefinition on this engine.
                    var context = new TaskTriggerContext(this, scheduledTask);
                    taskTrigger.Start(context);
                }
            }
        }

        [Obsolete("This class is used internally for compatibility reasons and will merge later in the Scheduler class")]
        protected override void OnStop()
        {
            // Stop walks the same lists as OnStart, copied under the same lock, so a task added
            // after start still has its triggers' Stop called even though they were never started.
            foreach (var scheduledTask in this.GetScheduledTasks())
            {
                foreach (var taskTrigger in scheduledTask.Triggers)
                {
                    taskTrigger.Stop();
                }
            }
        }

        [Obsolete("This class is used internally for compatibility reasons and will merge later in the Scheduler class")]
        protected override void OnScheduleTask(TaskDefinition task)
        {
            ValidationHelper.IsNotNull(task, nameof(task));

            // Adds take a lock on the list itself so that concurrent calls do not corrupt it.
            // Duplicates are not checked, so the same task added twice has its triggers started
            // twice.
            lock (this.scheduledTasks)
            {
                this.scheduledTasks.Add(task);
            }
        }

        /// <summary>
        /// Copies the scheduled tasks under the lock that OnScheduleTask takes.
        /// </summary>
        [Obsolete("This class is used internally for compatibility reasons and will merge later in the Scheduler class")]
        private TaskDefinition[] GetScheduledTasks()
        {
            lock (this.scheduledTasks)
            {
                return this.scheduledTasks.ToArray();
            }
        }

        /// <summary>
        /// Context handed to each trigger. It lets the trigger queue its task on the owning engine
        /// and reach services of the scheduler's execution context.
        /// </summary>
        private sealed class TaskTriggerContext : ITaskTriggerContext
        {
            private readonly TaskSchedulerEngine engine;
            private readonly TaskDefinition task;

            public TaskTriggerContext(TaskSchedulerEngine engine, TaskDefinition task)
            {
                ValidationHelper.IsNotNull(engine, nameof(engine));
                ValidationHelper.IsNotNull(task, nameof(task));

                this.engine = engine;
                this.task = task;
            }

            public TaskDefinition Task => this.task;

            /// <summary>
            /// The next schedule date is accepted but not used; every call posts one immediate run
            /// of the task.
            /// </summary>
            public void QueueTask(DateTime? nextScheduleDate = null)
            {
                this.engine.PostTaskRun(this.task);
            }

            /// <summary>
            /// May return null when the execution context has no service of that type.
            /// </summary>
            public object? TryGetService(Type serviceType)
            {
                return this.engine.Scheduler.ExecutionContext.TryGetService(serviceType);
            }
        }
    }
}
