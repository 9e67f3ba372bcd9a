using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Bus;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.Tests.TimeSeries
{
    /// <summary>
    /// A loaded entity store as the execution application would make it (the store itself is not built yet): the services of the
    /// default execution configuration plus the time-series and forecast managers in a ServiceCollection, each entity given them,
    /// the dependency graph of the entities, and each series initialized with its sources.
    /// </summary>
    internal sealed class TimeSeriesTestStore : IEntityStore
    {
        private readonly TimeSeriesDependencyGraph graph;

        /// <summary>
        /// Passes a no-op configure callback, so only the default registrations apply.
        /// </summary>
        public TimeSeriesTestStore(params EntityBase[] entities)
            : this(_ => { }, entities)
        {
        }

        public TimeSeriesTestStore(Action<IServiceCollection> configure, params EntityBase[] entities)
        {
            var configuration = ExecutionApplicationConfiguration.CreateDefaultConfiguration();
            configuration.AddTimeSeriesManager();
            configuration.AddTimeSeriesForecastDataManager();

            var services = new ServiceCollection().AddOptions();
            foreach (ApplicationServiceConfiguration service in configuration.ServicesType.Concat(configuration.EntityStoreServicesType))
            {
                // A preset instance takes precedence; otherwise the container constructs the
                // implementation type once as a singleton.
                if (service.Instance != null)
                {
                    services.AddSingleton(service.ContractType, service.Instance);
                }
                else
                {
                    services.AddSingleton(service.ContractType, service.ImplementationType);
                }
            }

            services.AddSingleton<IInternalEventBus, InternalEventBus>();
            services.AddSingleton<IExecutionApplication>(provider => new TimeSeriesTestApplication(provider));
            // Registering this object before BuildServiceProvider lets any service that asks for
            // IEntityStore get this test store back.
            services.AddSingleton<IEntityStore>(this);
            // Runs after all default registrations, so a test's registration for an existing
            // contract comes last and wins when a single service is resolved.
            configure(services);
            Services = services.BuildServiceProvider();

            graph = global::FendaVia.Em2s.TimeSeries.TimeSeriesDependencyGraph.Create(entities);
            foreach (EntityBase entity in entities)
            {
                // Each entity gets its own ToEm2sServiceProvider wrapper, but all of them share
                // the same built provider.
                entity.SetServiceProvider(Services.ToEm2sServiceProvider());
            }

            foreach (TimeSeriesBase timeSeries in entities.OfType<TimeSeriesBase>())
            {
                timeSeries.Initialize(graph.GetSources(timeSeries));
            }
        }

        public System.IServiceProvider Services { get; }

        /// <summary>
        /// Always true, because the constructor wires the entities and Load is never used.
        /// </summary>
        public bool IsLoaded => true;

        public ITimeSeriesDependencyGraph TimeSeriesDependencyGraph => graph;

        public object TryGetService(Type serviceType) => Services.GetService(serviceType);

        public Simulation Simulation => throw new NotSupportedException();

        public IReadOnlyEntitiesCollection Entities => throw new NotSupportedException();

        public IExecutionRepository ExecutionRepository => throw new NotSupportedException();

        public void Load(Simulation simulation, EntityStoreLoadOptions options) => throw new NotSupportedException();

        public void AddEntity(EntityBase entity) => throw new NotSupportedException();

        public EntityBase GetEntityById(Guid id) => throw new NotSupportedException();

        public IReadOnlyList<EntityBase> GetEntities(Type type) => throw new NotSupportedException();
    }
}
