/*
 * Describes a schedulable task: its scheduler, localizable name, options, triggers, and either a
 * fixed workflow or a factory that builds one. The two public constructors choose the workflow
 * source and share a private constructor that does the common checks. CreateInstance gets an
 * instance from the application's ITaskInstanceFactory and records it in a list guarded by a lock
 * on that list; RemoveInstance takes instances out and Dispose disposes them. UpdateOptions and
 * ClearTriggers reconfigure the definition in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace FendaVia.Em2s.Execution
{
    public class TaskDefinition : IDisposable
    {
        private readonly IScheduler scheduler;
        private readonly LocalizableString name;
        private readonly ITaskWorkflow workflow;
        /// <summary>
        /// Live instances. Every read and write locks on this list itself, and readers receive
        /// array snapshots.
        /// </summary>
        private readonly List<ITaskInstance> instances;
        private readonly System.IServiceProvider serviceProvider;
        private TaskOptionsBase options;
        private ReadOnlyCollection<TaskTrigger> triggers;
        private ITaskWorkflowFactory workflowFactory;
        private bool isDisposed;

        /// <summary>
        /// Factory form: the Workflow property builds a fresh workflow from workflowFactory and
        /// serviceProvider on each access.
        /// </summary>
        public TaskDefinition(IScheduler scheduler, LocalizableString name, ITaskWorkflowFactory workflowFactory, System.IServiceProvider serviceProvider, TaskOptionsBase options, IReadOnlyList<TaskTrigger> triggers, Guid? uniqueId = null)
            : this(scheduler, name, options, triggers, uniqueId)
        {
            ValidationHelper.IsNotNull(workflowFactory, nameof(workflowFactory));
            ValidationHelper.IsNotNull(serviceProvider, nameof(serviceProvider));

            this.workflowFactory = workflowFactory;
            this.serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Fixed form: every Workflow access returns this same workflow object.
        /// </summary>
        public TaskDefinition(IScheduler scheduler, LocalizableString name, ITaskWorkflow workflow, TaskOptionsBase options, IReadOnlyList<TaskTrigger> triggers, Guid? uniqueId = null)
            : this(scheduler, name, options, triggers, uniqueId)
        {
            ValidationHelper.IsNotNull(workflow, nameof(workflow));

            this.workflow = workflow;
        }

        private TaskDefinition(IScheduler scheduler, LocalizableString name, TaskOptionsBase options, IReadOnlyList<TaskTrigger> triggers, Guid? uniqueId = null)
        {
            ValidationHelper.IsNotNull(scheduler, nameof(scheduler));
            ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));
            ValidationHelper.IsNotNull(options, nameof(options));
            ValidationHelper.AllItemsAreNotNull(triggers, nameof(triggers));
            ValidationHelper.IsValidId(uniqueId, nameof(uniqueId));

            this.scheduler = scheduler;
            this.name = name;
            this.options = options;
            this.instances = new List<ITaskInstance>();
            this.triggers = triggers.ToReadOnlyCollection();
            UniqueId = uniqueId ?? default(Guid);
        }

        public Guid UniqueId { get; }

        public LocalizableString Name { get { return name; } }

        public ReadOnlyCollection<ITaskInstance> Instances
        {
            get
            {
                lock (instances)
                {
                    return new ReadOnlyCollection<ITaskInstance>(instances.ToArray());
                }
            }
        }

        public TaskOptionsBase Options
        {
            get
            {
                return options;
            }
        }

        public Dictionary<string, TaskMetaDataAttribute> MetadataAttributes => options.MetadataAttributes;

        public ReadOnlyCollection<TaskTrigger> Triggers
        {
            get
            {
                return triggers;
            }
        }

        internal ITaskWorkflow Workflow
        {
            get
            {
                // A fixed workflow always takes precedence, even after UpdateOptions swaps in a
                // new factory.
                var instance = workflow;
                if (instance == null)
                {
                    // Nothing is cached here: each read of Workflow on a factory-built definition
                    // creates a new workflow, so a caller that reads it twice works with two
                    // different objects.
                    instance = workflowFactory.Create(new TaskWorkflowCreationContext(serviceProvider.ToEm2sServiceProvider()));
                }

                return instance;
            }
        }

        internal IScheduler Scheduler { get { return scheduler; } }

        public void Dispose()
        {
            if (!isDisposed)
            {
                // The flag is set first so that a second Dispose call does nothing.
                isDisposed = true;
                ITaskInstance[] array;
                lock (instances)
                {
                    // The list is copied under the lock and the copy is disposed outside it, so
                    // the lock is not held while each instance's Dispose runs; for TaskInstance,
                    // that Dispose waits for its thread to end.
                    array = instances.ToArray();
                }

                array.Dispose();
            }
        }

        public override string ToString()
        {
            return Name.Value;
        }

        internal ITaskInstance CreateInstance(IExecutionContext context, int id, DateTime startTime)
        {
            // startTime must be UTC; the instance id is supplied by the caller.
            ValidationHelper.IsUtcDateTime(startTime, nameof(startTime));

            // With TaskInstanceFactory, the returned TaskInstance has already started its thread,
            // so the workflow can be running before the instance is added to the list below.
            var instance = context.Application.GetService<ITaskInstanceFactory>().CreateInstance(context, this, id, startTime);

            lock (instances)
            {
                instances.Add(instance);
            }

            // After the instance is recorded, the scheduler receives it together with the options'
            // OnCreatedAction.
            scheduler.NotifyState(instance?.Task?.Options?.OnCreatedAction, instance);

            return instance;
        }

        public void RemoveInstance(ITaskInstance instance)
        {
            ValidationHelper.IsNotNull(instance, nameof(instance));
            lock (instances)
            {
                instances.Remove(instance);
            }
        }

        internal void UpdateOptions(ScheduledTaskDefinition definition)
        {
            ValidationHelper.IsNotNull(definition, nameof(definition));

            // The fixed workflow field is left untouched, and the triggers are taken from the new
            // options' Triggers list.
            workflowFactory = definition.WorkflowFactory;
            options = definition.Options;
            triggers = new ReadOnlyCollection<TaskTrigger>(definition.Options.Triggers);
        }

        internal void ClearTriggers()
        {
            // Sets an empty collection rather than null, so readers of Triggers need no null
            // check.
            triggers = new ReadOnlyCollection<TaskTrigger>(Array.Empty<TaskTrigger>());
        }
    }
}
