namespace FendaVia.Em2s.Execution
{
    using System;

    /// <summary>
    ///     This class is a compatibility helper used to merge Scheduler.
    ///     Definitively implementation will move in Scheduler class to improve code readability.
    /// </summary>
    [Obsolete("Do not create and use SchedulerEngine implementation. Create implementation of TaskTrigger which allows to queue tasks instance.")]
    public sealed class TaskSchedulerEngineFactory : ISchedulerEngineFactory
    {
        [Obsolete("Do not create and use SchedulerEngine implementation. Create implementation of TaskTrigger which allows to queue tasks instance.")]
        public TaskSchedulerEngineFactory() { }

        /// <summary>
        /// The simulation is only checked for null. Every engine is created empty and does not
        /// depend on which simulation it serves.
        /// </summary>
        [Obsolete("Do not create and use SchedulerEngine implementation. Create implementation of TaskTrigger which allows to queue tasks instance.")]
        public SchedulerEngine Create(Simulation simulation)
        {
            ValidationHelper.IsNotNull(simulation, nameof(simulation));

            return new TaskSchedulerEngine();
        }
    }
}
