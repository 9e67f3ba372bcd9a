/*
 * Abstract base for scheduler engines, with every member marked obsolete so that using it raises
 * compiler warnings. The scheduler calls the internal Start, Stop, NotifyEvent and ScheduleTask
 * methods, and each forwards to a protected abstract hook; NotifyEvent and ScheduleTask first
 * check their argument for null. A derived engine talks back through two helpers: PostTaskRun
 * queues a task on the owning Scheduler and returns the new instance, and ReportExecutionProgress
 * passes progress to that Scheduler. Both helpers read the internal Scheduler property, so it must
 * be assigned before an engine calls them.
 */
using System;

namespace FendaVia.Em2s.Execution
{
    [Obsolete("Do not create and use SchedulerEngine implementation. Create implementation of TaskTrigger which allows to queue tasks instance.")]
    public abstract class SchedulerEngine
    {
        [Obsolete("Do not create and use SchedulerEngine implementation. Create implementation of TaskTrigger which allows to queue tasks instance.")]
        protected SchedulerEngine()
        {
        }

        [Obsolete("Do not create and use SchedulerEngine implementation. Create implementation of TaskTrigger which allows to queue tasks instance.")]
        internal Scheduler Scheduler { get; set; }

        [Obsolete("Do not create and use SchedulerEngine implementation. Create implementation of TaskTrigger which allows to queue tasks instance.")]
        protected abstract void OnStart(SchedulerStartupOptions options);

        [Obsolete("Do not create and use SchedulerEngine implementation. Create implementation of TaskTrigger which allows to queue tasks instance.")]
        internal void Start(SchedulerStartupOptions options)
        {
            // The options are passed through without a check, so a null value reaches OnStart
            // unchanged.
            OnStart(options);
        }

        [Obsolete("Do not create and use SchedulerEngine implementation. Create implementation of TaskTrigger which allows to queue tasks instance.")]
        protected abstract void OnStop();

        [Obsolete("Do not create and use SchedulerEngine implementation. Create implementation of TaskTrigger which allows to queue tasks instance.")]
        internal void Stop()
        {
            OnStop();
        }

        [Obsolete("Do not create and use SchedulerEngine implementation. Create implementation of TaskTrigger which allows to queue tasks instance.")]
        protected abstract void OnEventNotification(ISchedulerEvent @event);

        [Obsolete("Do not create and use SchedulerEngine implementation. Create implementation of TaskTrigger which allows to queue tasks instance.")]
        internal void NotifyEvent(ISchedulerEvent @event)
        {
            // The null check runs before the hook, so OnEventNotification implementations can rely
            // on a non-null event.
            ValidationHelper.IsNotNull(@event, nameof(@event));
            OnEventNotification(@event);
        }

        [Obsolete("Do not create and use SchedulerEngine implementation. Create implementation of TaskTrigger which allows to queue tasks instance.")]
        protected abstract void OnScheduleTask(TaskDefinition task);

        [Obsolete("Do not create and use SchedulerEngine implementation. Create implementation of TaskTrigger which allows to queue tasks instance.")]
        internal void ScheduleTask(TaskDefinition task)
        {
            ValidationHelper.IsNotNull(task, nameof(task));
            OnScheduleTask(task);
        }

        [Obsolete("Do not create and use SchedulerEngine implementation. Create implementation of TaskTrigger which allows to queue tasks instance.")]
        protected ITaskInstance PostTaskRun(TaskDefinition task)
        {
            ValidationHelper.IsNotNull(task, nameof(task));
            // The returned instance is whatever Scheduler.QueueTask creates for the task.
            return Scheduler.QueueTask(task);
        }

        [Obsolete("Do not create and use SchedulerEngine implementation. Create implementation of TaskTrigger which allows to queue tasks instance.")]
        protected void ReportExecutionProgress(SchedulerExecutionProgress executionProgress)
        {
            ValidationHelper.IsNotNull(executionProgress, nameof(executionProgress));
            Scheduler.ReportExecutionProgress(executionProgress);
        }
    }
}
