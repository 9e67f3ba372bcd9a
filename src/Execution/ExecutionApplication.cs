using System;
using System.Collections.ObjectModel;
using System.Linq;
using Lordetro.Em2s.Application.Observability;
using Lordetro.Em2s.Bus;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.FeatureManagement;
using FendaVia.Em2s.CentralApplication.Agents;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Data.Sql;
using FendaVia.Em2s.Entities;
using FendaVia.Em2s.Execution.Triggers.TimeSeriesChange;
using FendaVia.Em2s.Geography;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.Metrics;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.Dependencies;
using FendaVia.Em2s.Traces;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// The execution application: built from an <see cref="ExecutionApplicationConfiguration"/>, it
    /// initializes and sets up its modules, freezes the configuration, builds its services and its
    /// model, and runs the default simulation of the last closed configuration version between
    /// <see cref="Start"/> and <see cref="Stop"/>.
    /// </summary>
    public sealed class ExecutionApplication : IExecutionApplication, IExecutableApplication, IDisposable
    {
        /// <summary>
        /// The name of the file the default <see cref="IConfiguration"/> is read from, in the
        /// folder of the program.
        /// </summary>
        private const string SettingsFileName = "appsettings.json";

        private readonly ExecutionApplicationConfiguration configuration;
        private readonly ExecutionApplicationLog log;
        private readonly ExecutionApplicationModuleManager moduleManager;
        private readonly ModelMetadata model;
        private readonly ExecutionManager executionManager;
        private readonly ServiceProvider services;
        private bool modulesDisposed;
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutionApplication"/> class from a
        /// configuration, which is frozen from then on.
        /// </summary>
        /// <param name="configuration">The configuration of the application.</param>
        /// <exception cref="ArgumentNullException"><paramref name="configuration"/> is <see langword="null"/>.</exception>
        public ExecutionApplication(ExecutionApplicationConfiguration configuration)
        {
            ValidationHelper.IsNotNull(configuration, nameof(configuration));

            this.configuration = configuration;
            this.log = new ExecutionApplicationLog(configuration.TraceSource);

            // The modules register their types and services before the configuration is frozen.
            this.moduleManager = new ExecutionApplicationModuleManager(this, this.log);
            this.moduleManager.Initialize(configuration);
            this.moduleManager.Setup(configuration);
            configuration.Freeze();

            this.model = new ModelMetadata(configuration.ObjectsType, false);
            this.executionManager = new ExecutionManager(this, configuration, this.moduleManager, this.log);
            this.services = this.BuildServices();

            TextGeometryServiceProvider.Instance = this.GetService<ITextGeometryServices>();
        }

        /// <inheritdoc />
        public SiteApplication Site => this.configuration.Site;

        /// <inheritdoc />
        public Version Version => typeof(ExecutionApplication).Assembly.GetName().Version;

        /// <inheritdoc />
        public IModelMetadata Model => this.model;

        /// <inheritdoc />
        public ReadOnlyCollection<ApplicationModuleInfo> Modules => this.configuration.Modules;

        /// <inheritdoc />
        public IConfigurationVersionManager ConfigurationVersionManager => this.GetService<IConfigurationVersionManager>();

        /// <inheritdoc />
        public IExecutionRepositoriesFactory RepositoriesFactory => this.GetService<IExecutionRepositoriesFactory>();

        /// <inheritdoc />
        public IExecutionManager ExecutionManager => this.executionManager;

        /// <inheritdoc />
        public ISimulationManager SimulationManager => this.GetService<ISimulationManager>();

        /// <inheritdoc />
        public object TryGetService(Type serviceType)
        {
            ValidationHelper.IsNotNull(serviceType, nameof(serviceType));

            return this.services.GetService(serviceType);
        }

        /// <summary>
        /// Loads the default simulation, made to simulate the last closed configuration version,
        /// and starts it.
        /// </summary>
        /// <param name="startInfo">The start information; its progress receives the progress of the loading.</param>
        /// <returns>The information on the started instance.</returns>
        /// <exception cref="ConfigurationVersionNotFoundException">No configuration version is closed.</exception>
        public ApplicationInstanceStartedInfo Start(ExecutableApplicationStartInfo startInfo)
        {
            ValidationHelper.IsNotNull(startInfo, nameof(startInfo));

            this.log.TraceSource.TraceInformation(ExecutionResources.TraceStartingApplication);

            this.executionManager.LoadSimulation(this.GetDefaultSimulation(), new SimulationLoadOptions { Progress = startInfo.Progress });
            this.executionManager.Start();

            this.log.TraceSource.TraceInformation(ExecutionResources.TraceApplicationStarted);
            return new ApplicationInstanceStartedInfo();
        }

        /// <summary>
        /// Stops the running simulation, then disposes the modules.
        /// </summary>
        /// <param name="stopInfo">The stop information.</param>
        /// <returns>The information on the stopped instance.</returns>
        public ApplicationInstanceStoppedInfo Stop(ExecutableApplicationStopInfo stopInfo)
        {
            ValidationHelper.IsNotNull(stopInfo, nameof(stopInfo));

            this.log.TraceSource.TraceInformation(ExecutionResources.TraceStoppingApplication);

            if (this.executionManager.IsStarted)
            {
                this.executionManager.Stop();
            }

            this.DisposeModules();

            this.log.TraceSource.TraceInformation(ExecutionResources.TraceApplicationStopped);
            return new ApplicationInstanceStoppedInfo();
        }

        /// <summary>
        /// Stops the running simulation, disposes the modules and the services.
        /// </summary>
        public void Dispose()
        {
            if (this.disposed)
            {
                return;
            }

            this.disposed = true;
            this.executionManager.Dispose();
            this.DisposeModules();
            this.services.Dispose();
        }

        /// <summary>
        /// Gets the default simulation, made to simulate the last closed configuration version when
        /// it simulates another one or does not exist yet.
        /// </summary>
        private Simulation GetDefaultSimulation()
        {
            ConfigurationVersion version = this.ConfigurationVersionManager.Get(new ConfigurationVersionCriteria())
                .Where(v => v.IsClosed)
                .OrderBy(v => v.Id)
                .LastOrDefault();

            if (version == null)
            {
                throw new ConfigurationVersionNotFoundException(ConfigurationResources.NoClosedVersionFound);
            }

            Simulation simulation = this.SimulationManager.GetDefault();
            if (simulation == null || simulation.VersionId != version.Id)
            {
                simulation = this.SimulationManager.UpdateDefault(new DefaultSimulationSettings(version));
            }

            return simulation;
        }

        /// <summary>
        /// Disposes the modules once.
        /// </summary>
        private void DisposeModules()
        {
            if (!this.modulesDisposed)
            {
                this.modulesDisposed = true;
                this.moduleManager.Dispose();
            }
        }

        /// <summary>
        /// Builds the services: those of the configuration, then, for each contract the
        /// configuration leaves out, the one the application provides.
        /// </summary>
        private ServiceProvider BuildServices()
        {
            var services = new ServiceCollection();

            foreach (ApplicationServiceConfiguration service in this.configuration.ServicesType)
            {
                if (service.Instance != null)
                {
                    services.AddSingleton(service.ContractType, service.Instance);
                }
                else
                {
                    services.AddSingleton(service.ContractType, service.ImplementationType);
                }
            }

            // The application, its parts and what the loaded simulation gives; the latter change
            // with each simulation, so they are read on each request.
            services.AddSingleton<IExecutionApplication>(this);
            services.AddSingleton(this.configuration);
            services.AddSingleton(this.log);
            services.AddSingleton<IModelMetadata>(this.model);
            services.AddSingleton<IExecutionManager>(this.executionManager);
            services.AddTransient<IEntityStore>(_ => this.executionManager.EntityStore);
            services.AddTransient<IExecutionContext>(_ => this.executionManager.CurrentContext);
            services.AddTransient<IExecutionRepository>(_ => this.executionManager.EntityStore?.ExecutionRepository);

            // Scheduling and tasks.
            services.AddLogging();
            services.AddOptions();
            services.AddMetrics();
            services.TryAddSingleton<IInternalEventBus, InternalEventBus>();
            services.TryAddSingleton<System.Reactive.Concurrency.IScheduler>(System.Reactive.Concurrency.Scheduler.Default);
            services.TryAddSingleton<SchedulerInstrumentations>();
            services.TryAddSingleton<SchedulerInstrumentationsEventHandler>();
            services.AddSingleton<IInternalEventHandler<ITaskCompleted>>(provider => provider.GetRequiredService<SchedulerInstrumentationsEventHandler>());
            services.AddSingleton<IInternalEventHandler<ITaskProgressUpdated>>(provider => provider.GetRequiredService<SchedulerInstrumentationsEventHandler>());

            // Storage.
            services.TryAddSingleton<IConfiguration>(_ => new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile(SettingsFileName, optional: true)
                .Build());
            services.TryAddScoped<ISimulationRepository, SqlSimulationRepository>();
            services.TryAddScoped<IConfigurationVersionRepository, SqlConfigurationVersionRepository>();
            services.TryAddSingleton<IConfigurationUserIdentityProvider>(provider => new DefaultConfigurationUserIdentityProvider(provider.GetService<IHttpContextAccessor>()));
            services.TryAddSingleton<ConfigurationVersionCache>();
            services.TryAddSingleton<IConfigurationApplication>(provider => provider.GetRequiredService<IConfigurationRepositoriesFactory>().Application);
            services.TryAddSingleton<IEntityAdditionalInformationProvider, EntityAdditionalInformationProvider>();

            // Computing and triggers.
            services.TryAddSingleton<IDeferredSamplesSavingService, DeferredSamplesSavingService>();
            services.TryAddSingleton<TimeSeriesChangeEventMonitoringService>();
            services.TryAddSingleton<ITimeSeriesChangeEventService>(provider => provider.GetRequiredService<TimeSeriesChangeEventMonitoringService>());
            services.TryAddSingleton<ITimeSeriesChangeEventPublisher>(provider => provider.GetRequiredService<TimeSeriesChangeEventMonitoringService>());
            services.TryAddSingleton<TimeSeriesChangeEventHandler>();
            services.AddSingleton<IInternalEventHandler<IScalarTimeSeriesDataSamplesSaved>>(provider => provider.GetRequiredService<TimeSeriesChangeEventHandler>());
            services.AddSingleton<IInternalEventHandler<IScalarTimeSeriesDataSampleDeleted>>(provider => provider.GetRequiredService<TimeSeriesChangeEventHandler>());
            services.TryAddSingleton<ComputeManagerInstrumentation>();
            services.TryAddSingleton<TimeSeriesActivitySourcePublisher>();

            // Application contexts.
            services.TryAddScoped<IScopedApplicationContext, ScopedApplicationContext>();
            services.TryAddScoped<IApplicationContext, ApplicationContext>();
            services.TryAddSingleton<IVersionedApplicationContext, ExecutionVersionedApplicationContext>();

            // The entity service of the stateless mode, with its query handlers: those the
            // configuration registers as services (a module's RegisterService<THandler>()), then the
            // default ones (the first one of a query and entity type is kept).
            services.TryAddSingleton<IRootServiceProvider>(provider => new RootServiceProvider(provider));
            services.TryAddSingleton<EntityServiceCache>();
            services.TryAddScoped<IEntityService, EntityService>();
            services.TryAddScoped<ITimeSeriesDependenciesRepository, SqlTimeSeriesDependenciesRepository>();
            Type[] defaultHandlers =
            [
                typeof(EntityByIdQueryHandler<>),
                typeof(EntitiesByTypeQueryHandler<>),
                typeof(EntitiesHierarchyQueryHandler),
                typeof(GetComputedSeriesSourcesQueryHandler),
                typeof(GetComputedSeriesTargetsQueryHandler),
            ];
            foreach (Type handler in this.configuration.ServicesType.Select(service => service.ImplementationType ?? service.Instance.GetType()).Concat(defaultHandlers))
            {
                EntitiesQueryHandlerRegistration registration = EntitiesQueryHandlerRegistrations.From(handler);
                if (registration != null)
                {
                    services.AddSingleton(registration);
                }
            }

            // The rest the code reads.
            services.TryAddSingleton<ITextGeometryServices, TextGeometryServices>();
            services.AddFeatureManagement();
            // Feature flags are read where the project's own feature checks read them.
            services.AddSingleton<IFeatureDefinitionProvider>(provider => new ConfigurationFeatureDefinitionProvider(
                provider.GetRequiredService<IConfiguration>().GetSection(FeatureManagementConstants.FeaturesSectionKey))
            {
                RootConfigurationFallbackEnabled = true,
            });

            return services.BuildServiceProvider();
        }
    }
}
