namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Schedules the tasks of the configuration: when the simulation starts, each <see cref="TaskBase"/>
    /// entity of the entity store whose scheduler configuration gives options is registered as a
    /// scheduled task under its name.
    /// </summary>
    internal sealed class TaskEntitiesService : IExecutionApplicationService
    {
        /// <inheritdoc />
        public void Loading(IExecutionApplicationServiceLoadingContext context)
        {
        }

        /// <inheritdoc />
        public void Loaded(IExecutionApplicationServiceLoadedContext context)
        {
        }

        /// <summary>
        /// Registers each task entity whose scheduler is enabled and has triggers.
        /// </summary>
        /// <param name="context">The context of the starting simulation.</param>
        public void Starting(IExecutionApplicationServiceStartingContext context)
        {
            ValidationHelper.IsNotNull(context, nameof(context));

            foreach (TaskBase task in context.EntityStore.GetAll<TaskBase>())
            {
                ScheduledTaskOptions options = task.Scheduler?.BuildOptions();
                if (options != null)
                {
                    context.RegisterTask(LocalizableString.FromString(task.Name), task, options);
                }
            }
        }
    }
}
