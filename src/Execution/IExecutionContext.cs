using System;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Represents an execution context.
    /// </summary>
    public interface IExecutionContext : IServiceProvider
    {
        /// <summary>
        /// Gets the application instance.
        /// </summary>
        IExecutionApplication Application { get; }

        /// <summary>
        /// Gets the simulation associated with the current execution context.
        /// </summary>
        Simulation Simulation { get; }

        /// <summary>
        /// Gets the entity store containing all entities associated with the current execution context.
        /// </summary>
        IEntityStore EntityStore { get; }

        /// <summary>
        /// Gets the execution manager.
        /// </summary>
        IExecutionManager ExecutionManager { get; }

        /// <summary>
        /// Gets the execution repository.
        /// </summary>
        IExecutionRepository ExecutionRepository { get; }

        /// <summary>
        /// Gets the scheduler.
        /// </summary>
        IScheduler Scheduler { get; }

        /// <summary>
        /// Gets the compute manager.
        /// </summary>
        IComputeManager ComputeManager { get; }

        /// <summary>
        /// Gets the time service.
        /// </summary>
        ITimeService TimeService { get; }

        /// <summary>
        /// Gets a service provider, alongside the context's own IServiceProvider.
        /// </summary>
        System.IServiceProvider ServiceProvider { get; }
    }
}
