#pragma warning disable SA1636 // File header copyright text should match
namespace FendaVia.Em2s.Execution
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    ///     Represents the state of a <see cref="TaskDefinition"/>.
    /// </summary>
    [DataContract(Namespace = EntitiesSerializationSettings.DefaultNamespace, Name = "taskState")]
    public sealed class TaskState
    {
        [DataMember(Name = "name")]
        private readonly string name;

        [DataMember(Name = "instances")]
        private readonly TaskInstanceState[] instances;

        private ReadOnlyCollection<TaskInstanceState>? instancesCollection;

        /// <summary>
        ///     Initializes a new instance of the <see cref="TaskState"/> class.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <exception cref="ArgumentNullException"><paramref name="task"/> is <see langword="null"/>.</exception>
        public TaskState(TaskDefinition task)
        {
            ValidationHelper.IsNotNull(task, nameof(task));

            this.name = (string)task.Name;
            this.instances = task.Instances.Select(instance => new TaskInstanceState(instance)).ToArray();
        }

        public string Name => this.name;

        /// <summary>
        /// The read-only wrapper is built lazily on first access and then reused. It wraps the same
        /// array and does not copy it.
        /// </summary>
        public ReadOnlyCollection<TaskInstanceState> Instances => this.instancesCollection ??= new ReadOnlyCollection<TaskInstanceState>(this.instances);
    }
}
