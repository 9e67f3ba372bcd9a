using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Holds the entities of the loaded simulation, their time-series dependency graph and the
    /// entity-store services; it is the service provider of each of its entities.
    /// </summary>
    internal sealed class EntityStore : IEntityStore
    {
        private readonly IExecutionApplication application;
        private readonly ReadOnlyEntitySet entities;
        private readonly EntityStoreServiceProvider services;
        private Simulation simulation;
        private TimeSeriesDependencyGraph timeSeriesDependencyGraph;
        private IExecutionRepository executionRepository;
        private bool isLoaded;

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityStore"/> class over the entities of a
        /// simulation; <see cref="Load"/> makes them ready.
        /// </summary>
        /// <param name="application">The execution application.</param>
        /// <param name="configuration">The configuration, which registers the entity-store services.</param>
        /// <param name="entities">The entities.</param>
        public EntityStore(IExecutionApplication application, ExecutionApplicationConfiguration configuration, ReadOnlyEntitySet entities)
        {
            ValidationHelper.IsNotNull(application, nameof(application));
            ValidationHelper.IsNotNull(configuration, nameof(configuration));
            ValidationHelper.IsNotNull(entities, nameof(entities));

            this.application = application;
            this.entities = entities;
            this.services = new EntityStoreServiceProvider(this, application, configuration.EntityStoreServicesType);
        }

        /// <inheritdoc />
        public bool IsLoaded => this.isLoaded;

        /// <inheritdoc />
        public Simulation Simulation => this.simulation;

        /// <inheritdoc />
        public IReadOnlyEntitiesCollection Entities => this.entities;

        /// <inheritdoc />
        public IExecutionRepository ExecutionRepository => this.executionRepository;

        /// <inheritdoc />
        public ITimeSeriesDependencyGraph TimeSeriesDependencyGraph => this.timeSeriesDependencyGraph;

        /// <summary>
        /// Loads the simulation: the time-series dependency graph is built, the entity-store
        /// services are made, each entity gets the store as its service provider and is initialized,
        /// each time series is initialized with its sources, the execution state of the entities is
        /// read from the execution repository, and the store is written to the DGML file that the
        /// execution section names, if any.
        /// </summary>
        /// <param name="simulation">The simulation.</param>
        /// <param name="options">The options of the loading.</param>
        /// <exception cref="InvalidOperationException">The store is already loaded.</exception>
        public void Load(Simulation simulation, EntityStoreLoadOptions options)
        {
            ValidationHelper.IsNotNull(simulation, nameof(simulation));
            ValidationHelper.IsNotNull(options, nameof(options));

            if (this.simulation != null)
            {
                throw new InvalidOperationException(ExecutionResources.EntityStoreAlreadyCreated);
            }

            this.simulation = simulation;
            const int Steps = 4;

            options.Progress.Report(0, Steps, ExecutionUIResources.EntityStoreTimeSeriesDependencyGraphInitialization);
            this.timeSeriesDependencyGraph = Em2s.TimeSeries.TimeSeriesDependencyGraph.Create(this.entities);
            this.services.CreateServices();

            options.Progress.Report(1, Steps, ExecutionUIResources.EntityStoreEntitiesInitialization);
            ExecutionApplicationTrace.Source.TraceVerbose(ExecutionResources.EntityStoreEntitiesInitialization);
            var loadingContext = new ExecutionApplicationLoadingContext(this.application, simulation, this.entities);
            foreach (EntityBase entity in this.entities)
            {
                entity.SetServiceProvider(this);
                entity.StartInitialization(loadingContext);
            }

            options.Progress.Report(2, Steps, ExecutionUIResources.EntityStoreTimeSeriesInitialization);
            foreach (TimeSeriesBase timeSeries in this.entities.OfType<TimeSeriesBase>())
            {
                timeSeries.Initialize(this.timeSeriesDependencyGraph.GetSources(timeSeries));
            }

            ExecutionApplicationTrace.Source.TraceVerbose(ExecutionResources.EntityStoreEntitiesInitialized);

            options.Progress.Report(3, Steps, ExecutionUIResources.EntityStoreLoadingEntities);
            this.executionRepository = this.application.RepositoriesFactory.CreateExecutionRepository(simulation);
            this.executionRepository.Fill(this.entities);

            this.DumpDgml();
            this.isLoaded = true;
            options.Progress.Report(1m);
        }

        /// <summary>
        /// Adds an entity, whose service provider becomes the store.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <exception cref="InvalidOperationException">The store holds an entity of the same identifier.</exception>
        public void AddEntity(EntityBase entity)
        {
            ValidationHelper.IsNotNull(entity, nameof(entity));

            if (this.entities.Contains(entity))
            {
                throw new InvalidOperationException(StringHelper.FormatCurrentCulture(ExecutionResources.UnableToAddEntityInEntityStore, entity.Id));
            }

            this.entities.Add(entity);
            entity.SetServiceProvider(this);
        }

        /// <inheritdoc />
        public EntityBase GetEntityById(Guid id)
        {
            return this.entities.TryGet(id);
        }

        /// <inheritdoc />
        public IReadOnlyList<EntityBase> GetEntities(Type type)
        {
            return this.entities.GetAll(type);
        }

        /// <inheritdoc />
        public object TryGetService(Type serviceType)
        {
            return this.services.TryGetService(serviceType);
        }

        /// <summary>
        /// Disposes the entity-store services that the store made.
        /// </summary>
        internal void Close()
        {
            this.services.Dispose();
        }

        /// <summary>
        /// Writes the store to the DGML file that the execution section names; a failure is traced
        /// and does not stop the loading.
        /// </summary>
        private void DumpDgml()
        {
            string path = ExecutionSection.Current.EntityStore.DgmlDumpFile;
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            try
            {
                using (var writer = new StreamWriter(path))
                {
                    DgmlEntityStoreGraph.Build(this).Save(writer);
                }

                ExecutionApplicationTrace.Source.TraceVerbose(ExecutionResources.TraceDumpEntityStore);
            }
            catch (Exception exception)
            {
                ExecutionApplicationTrace.Source.TraceException(exception, ExecutionResources.TraceDumpEntityStoreFailed);
            }
        }
    }
}
