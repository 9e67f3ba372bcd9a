using System;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// The context of a running simulation: its application, entity store, scheduler and compute
    /// manager. The services it does not hold itself are those of the entity store, then of the
    /// application.
    /// </summary>
    internal sealed class ExecutionContext : IExecutionContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutionContext"/> class. The scheduler and
        /// the compute manager, which are made from the context, are set afterwards.
        /// </summary>
        /// <param name="application">The execution application.</param>
        /// <param name="simulation">The running simulation.</param>
        /// <param name="entityStore">The entity store of the simulation.</param>
        /// <param name="executionManager">The execution manager.</param>
        /// <param name="serviceProvider">The services of the application.</param>
        public ExecutionContext(IExecutionApplication application, Simulation simulation, IEntityStore entityStore, IExecutionManager executionManager, System.IServiceProvider serviceProvider)
        {
            ValidationHelper.IsNotNull(application, nameof(application));
            ValidationHelper.IsNotNull(simulation, nameof(simulation));
            ValidationHelper.IsNotNull(entityStore, nameof(entityStore));
            ValidationHelper.IsNotNull(executionManager, nameof(executionManager));
            ValidationHelper.IsNotNull(serviceProvider, nameof(serviceProvider));

            this.Application = application;
            this.Simulation = simulation;
            this.EntityStore = entityStore;
            this.ExecutionManager = executionManager;
            this.ServiceProvider = serviceProvider;
            this.TimeService = application.GetService<ITimeService>();
        }

        /// <inheritdoc />
        public IExecutionApplication Application { get; }

        /// <inheritdoc />
        public Simulation Simulation { get; }

        /// <inheritdoc />
        public IEntityStore EntityStore { get; }

        /// <inheritdoc />
        public IExecutionManager ExecutionManager { get; }

        /// <inheritdoc />
        public IExecutionRepository ExecutionRepository => this.EntityStore.ExecutionRepository;

        /// <inheritdoc />
        public IScheduler Scheduler { get; internal set; }

        /// <inheritdoc />
        public IComputeManager ComputeManager { get; internal set; }

        /// <inheritdoc />
        public ITimeService TimeService { get; }

        /// <inheritdoc />
        public System.IServiceProvider ServiceProvider { get; }

        /// <inheritdoc />
        public object TryGetService(Type serviceType)
        {
            ValidationHelper.IsNotNull(serviceType, nameof(serviceType));

            if (serviceType == typeof(IExecutionContext))
            {
                return this;
            }

            if (serviceType == typeof(IScheduler))
            {
                return this.Scheduler;
            }

            if (serviceType == typeof(IComputeManager))
            {
                return this.ComputeManager;
            }

            return this.EntityStore.TryGetService(serviceType);
        }
    }
}
