namespace FendaVia.Em2s.Execution
{
    /// <summary>
    ///     Exposes an API to schedule a <see cref="TaskDefinition"/>.
    /// </summary>
    public abstract class TaskTrigger
    {
        /// <summary>
        ///     Subclasses should start their task triggering mechanism.
        /// </summary>
        /// <param name="context">
        ///     The task scheduling context that can be used to queue the task instance.
        ///     The task can be also retrieved to access information from.
        /// </param>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> is <see langword="null"/>.</exception>
        /// <exception cref="TaskExecutionException">
        ///     <paramref name="context"/>.<see cref="ITaskTriggerContext.Task"/>.<see cref="TaskDefinition.Strategy"/> is unsupported.
        /// </exception>
        /// <exception cref="TaskExecutionException">
        ///     There is no task instance eligible for queuing, for instance because all instances are paralleled or parallelism is disabled.
        /// </exception>
        protected abstract void OnStart(ITaskTriggerContext context);

        /// <summary>
        ///     Initializes a new instance of the <see cref="TaskTrigger"/> class.
        /// </summary>
        protected TaskTrigger() { }

        /// <summary>
        /// Options are assigned from inside the assembly. They stay at the default of
        /// ScheduledTaskOptions until something sets them.
        /// </summary>
        internal ScheduledTaskOptions Options { get; set; }

        /// <summary>
        /// Start and Stop are the internal entry points used by the engine, and they forward to the
        /// protected hooks. Stop has an empty default, so triggers without resources need not
        /// override it.
        /// </summary>
        internal void Start(ITaskTriggerContext context)
        {
            this.OnStart(context);
        }

        internal void Stop()
        {
            this.OnStop();
        }

        protected virtual void OnStop() { }
    }
}
