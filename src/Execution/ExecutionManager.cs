using System;
using System.Linq;
using FendaVia.Em2s.Configuration;
using Lordetro.Em2s.Application.Observability;
using FendaVia.Em2s.Traces;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Loads a simulation into an entity store, starts it with a scheduler and a compute manager,
    /// stops it, and tells each change of state through <see cref="ExecutionStateChanged"/>. The
    /// modules and the application services are called at each step.
    /// </summary>
    internal sealed class ExecutionManager : IExecutionManager, ISchedulerReportingExecutionProgress
    {
        private readonly IExecutionApplication application;
        private readonly ExecutionApplicationConfiguration configuration;
        private readonly ExecutionApplicationModuleManager moduleManager;
        private readonly ExecutionApplicationServiceManager serviceManager;
        private readonly ExecutionApplicationLog log;
        private readonly object sync = new object();

        private ExecutionStateInfo executionState;
        private EntityStore entityStore;
        private ExecutionContext currentContext;
        private Scheduler scheduler;
        private SchedulerExecutionProgress schedulerProgress;
        private bool isStarted;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutionManager"/> class.
        /// </summary>
        /// <param name="application">The execution application.</param>
        /// <param name="configuration">The configuration of the application.</param>
        /// <param name="moduleManager">The manager of the modules of the application.</param>
        /// <param name="log">The log of the application.</param>
        public ExecutionManager(IExecutionApplication application, ExecutionApplicationConfiguration configuration, ExecutionApplicationModuleManager moduleManager, ExecutionApplicationLog log)
        {
            ValidationHelper.IsNotNull(application, nameof(application));
            ValidationHelper.IsNotNull(configuration, nameof(configuration));
            ValidationHelper.IsNotNull(moduleManager, nameof(moduleManager));
            ValidationHelper.IsNotNull(log, nameof(log));

            this.application = application;
            this.configuration = configuration;
            this.moduleManager = moduleManager;
            this.serviceManager = new ExecutionApplicationServiceManager(application, configuration);
            this.log = log;
            this.executionState = ExecutionStateInfo.CreateNothingLoadedState();
        }

        /// <inheritdoc />
        public event EventHandler<ExecutionStateChangedEventArgs> ExecutionStateChanged;

        /// <inheritdoc />
        public ExecutionStateInfo ExecutionState => this.executionState;

        /// <inheritdoc />
        public IExecutionApplication Application => this.application;

        /// <inheritdoc />
        public IExecutionContext CurrentContext => this.currentContext;

        /// <inheritdoc />
        public IEntityStore EntityStore => this.entityStore;

        /// <inheritdoc />
        public bool IsStarted => this.isStarted;

        /// <summary>
        /// Loads a simulation: the entities of its configuration version are read, given to the
        /// modules and services (Loading), loaded into a new entity store, then the modules and
        /// services are told (Loaded). A running simulation is stopped first.
        /// </summary>
        /// <param name="simulation">The simulation to load.</param>
        /// <param name="options">The options of the loading.</param>
        public void LoadSimulation(Simulation simulation, SimulationLoadOptions options)
        {
            ValidationHelper.IsNotNull(simulation, nameof(simulation));
            ValidationHelper.IsNotNull(options, nameof(options));

            lock (this.sync)
            {
                if (this.isStarted)
                {
                    this.Stop();
                }

                this.log.TraceSource.TraceInformation(ExecutionResources.ExecutionManagerLoadingSimulation, simulation.Name);
                this.SetState(new ExecutionStateInfo(simulation, Execution.ExecutionState.Loading));

                ReadOnlyEntitySet entities = this.ReadEntities(simulation, options.Progress);

                var loadingContext = new ExecutionApplicationLoadingContext(this.application, simulation, entities);
                this.moduleManager.Loading(loadingContext);
                this.serviceManager.Loading(loadingContext);

                // The store replaces the previous one before it loads, since the execution
                // repository it creates reads the entities through the application.
                this.entityStore?.Close();
                this.log.TraceSource.TraceInformation(ExecutionResources.ExecutionManagerLoadingEntityStore);
                this.entityStore = new EntityStore(this.application, this.configuration, entities);
                this.entityStore.Load(simulation, new EntityStoreLoadOptions
                {
                    Progress = options.Progress,
                    ForceInvalidConfigurationVersion = options.ForceInvalidConfigurationVersion,
                });
                this.log.TraceSource.TraceInformation(ExecutionResources.ExecutionManagerEntityStoreLoaded);

                var loadedContext = new ExecutionApplicationLoadedContext(this.application, simulation);
                this.moduleManager.Loaded(loadedContext);
                this.serviceManager.Loaded(loadedContext);

                this.SetState(new ExecutionStateInfo(simulation, Execution.ExecutionState.Loaded));
                this.log.TraceSource.TraceInformation(ExecutionResources.ExecutionManagerSimulationLoaded);
                this.application.TryGetService<IExecutionManagerLogger>()?.LogOperation(ExecutionSimulationOperationType.Loaded, simulation);
            }
        }

        /// <summary>
        /// Starts the loaded simulation: the modules and services register their tasks (Starting),
        /// the execution context, the scheduler and the compute manager are made, the scheduler
        /// starts unless the scheduled tasks are disabled, and the modules are told (Started).
        /// </summary>
        /// <exception cref="InvalidOperationException">No simulation is loaded, or it already runs.</exception>
        public void Start()
        {
            lock (this.sync)
            {
                if (this.isStarted)
                {
                    throw new InvalidOperationException(ExecutionResources.SimulationCurrentlyRunning);
                }

                if (this.entityStore == null || !this.entityStore.IsLoaded)
                {
                    throw new InvalidOperationException(ExecutionResources.NoSimulationLoaded);
                }

                Simulation simulation = this.entityStore.Simulation;
                this.log.TraceSource.TraceInformation(ExecutionResources.ExecutionManagerStartingSimulation, simulation.Name);
                this.SetState(new ExecutionStateInfo(simulation, Execution.ExecutionState.Starting));

                var startingContext = new ExecutionApplicationStartingContext(this.application, simulation);
                this.moduleManager.Starting(startingContext);
                this.serviceManager.Starting(startingContext);

                var context = new ExecutionContext(this.application, simulation, this.entityStore, this, this.application.GetService<System.IServiceProvider>());
                this.scheduler = new Scheduler(context, this.application.GetService<ISchedulerEngineFactory>().Create(simulation), this, new ScheduledTasksConfiguration(startingContext.ScheduledTasks));
                context.Scheduler = this.scheduler;
                context.ComputeManager = new ComputeManager.ComputeManager(context, this.application.GetService<ComputeManagerInstrumentation>(), this.application.GetService<TimeSeriesActivitySourcePublisher>());
                this.currentContext = context;

                if (!ExecutionSection.Current.Scheduler.DisableScheduledTasks)
                {
                    this.scheduler.Start(new SchedulerStartupOptions());
                }

                this.moduleManager.Started(new ExecutionApplicationModuleStartedContext(this.application, simulation));

                this.isStarted = true;
                this.SetState(new ExecutionStateInfo(simulation, Execution.ExecutionState.Running, this.schedulerProgress ?? new SchedulerExecutionProgress(StringHelper.FormatCurrentUICulture(ExecutionUIResources.ExecutionStateRunning, simulation.Name))));
                this.log.TraceSource.TraceInformation(ExecutionResources.ExecutionManagerSimulationStarted);
                this.application.TryGetService<IExecutionManagerLogger>()?.LogOperation(ExecutionSimulationOperationType.Started, simulation);
            }
        }

        /// <summary>
        /// Stops the running simulation: the modules are told (Closing), then the scheduler stops.
        /// The simulation stays loaded.
        /// </summary>
        /// <exception cref="InvalidOperationException">No simulation runs.</exception>
        public void Stop()
        {
            lock (this.sync)
            {
                if (!this.isStarted)
                {
                    throw new InvalidOperationException(ExecutionResources.NoSimulationCurrentlyRunning);
                }

                Simulation simulation = this.entityStore.Simulation;
                this.log.TraceSource.TraceInformation(ExecutionResources.ExecutionManagerStoppingSimulation);
                this.SetState(new ExecutionStateInfo(simulation, Execution.ExecutionState.Stopping));

                this.moduleManager.Closing(new ExecutionApplicationClosingContext(this.application));

                this.scheduler.Stop();
                this.scheduler.Dispose();
                this.scheduler = null;
                this.currentContext = null;
                this.schedulerProgress = null;
                this.isStarted = false;

                this.SetState(new ExecutionStateInfo(simulation, Execution.ExecutionState.Stopped));
                this.log.TraceSource.TraceInformation(ExecutionResources.ExecutionManagerSimulationStoped);
                this.application.TryGetService<IExecutionManagerLogger>()?.LogOperation(ExecutionSimulationOperationType.Stopped, simulation);
            }
        }

        /// <summary>
        /// Keeps the activity the scheduler reports; while the simulation runs, each report is a
        /// new Running state.
        /// </summary>
        /// <param name="executionProgress">The activity of the scheduler.</param>
        public void ReportExecutionProgress(SchedulerExecutionProgress executionProgress)
        {
            ValidationHelper.IsNotNull(executionProgress, nameof(executionProgress));

            this.schedulerProgress = executionProgress;
            ExecutionStateInfo state = this.executionState;
            if (state.State == Execution.ExecutionState.Running)
            {
                this.SetState(new ExecutionStateInfo(state.Simulation, Execution.ExecutionState.Running, executionProgress));
            }
        }

        /// <summary>
        /// Stops the running simulation and releases the services of the entity store.
        /// </summary>
        public void Dispose()
        {
            lock (this.sync)
            {
                if (this.isStarted)
                {
                    this.Stop();
                }

                this.entityStore?.Close();
            }
        }

        /// <summary>
        /// Reads the entities of the configuration version of a simulation, each embedded entity
        /// beside its root.
        /// </summary>
        private ReadOnlyEntitySet ReadEntities(Simulation simulation, IProgress progress)
        {
            progress.Report(ExecutionResources.LoadEntitiesOfSimulation);

            ConfigurationVersion version = this.application.ConfigurationVersionManager
                .Get(new ConfigurationVersionCriteria { VersionId = simulation.VersionId })
                .SingleOrDefault();
            if (version == null)
            {
                throw new ConfigurationVersionNotFoundException(StringHelper.FormatCurrentCulture(ConfigurationResources.ConfigurationVersionDoesNotExist, simulation.VersionId));
            }

            using (IConfigurationRepository repository = this.application.RepositoriesFactory.CreateConfigurationRepository(version))
            {
                return new ReadOnlyEntitySet(
                    ObjectHelper.FlattenEmbeddedEntities(repository.Get(new ObjectCriteria()), ConfigurationPersistableObjectVisitorContext.Instance).OfType<EntityBase>(),
                    this.configuration);
            }
        }

        /// <summary>
        /// Sets the state and raises <see cref="ExecutionStateChanged"/>.
        /// </summary>
        private void SetState(ExecutionStateInfo state)
        {
            this.executionState = state;
            this.ExecutionStateChanged?.Invoke(this, new ExecutionStateChangedEventArgs(state));
        }
    }
}
