/*
 * Task scheduler. It finds task definitions by criteria, runs a named workflow with manual options
 * and returns the instance, and waits on an instance by id with a timeout. NotifyEvent is marked
 * obsolete.
 */
using System;
using System.Collections.Generic;

namespace FendaVia.Em2s.Execution
{
    public interface IScheduler
    {
        IReadOnlyList<TaskDefinition> FindTasks(TaskCriteria criteria);

        ITaskInstance Run(LocalizableString name, ITaskWorkflow workflow, ManualTaskOptions options);

        ITaskInstance Wait(int id, TimeSpan timeout);

        [Obsolete("Do not use IScheduler.NotifyEvent() feature. " +
                  "Developers have to manage by themself the communication with the ITaskWorkflow instance execution")]
        void NotifyEvent(ISchedulerEvent @event);

        /// <summary>
        /// This and the next two members are internal, so they can be called only from this
        /// assembly: they notify instance state, add instances and handle an instance's end.
        /// </summary>
        internal void NotifyState(Action<ITaskInstance> notifyAction, ITaskInstance instance);

        internal void AddInstance(ITaskInstance instance);

        internal void OnEndTaskInstance(ITaskInstance instance);
    }
}
