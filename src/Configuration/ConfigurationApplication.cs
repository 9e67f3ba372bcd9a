using System;
using System.Collections.ObjectModel;
using System.Linq;
using FendaVia.Em2s.Data.Sql;
using FendaVia.Em2s.Geography;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.TimeSeries.Dependencies;
using Lordetro.Em2s.Bus;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FeatureManagement;

namespace FendaVia.Em2s.Configuration
{
    /// <summary>
    /// The configuration application: the versions of the configuration, their entities, their
    /// validation, auto-configuration, export and import, run with the services that its
    /// <see cref="ConfigurationApplicationConfiguration"/> registers.
    /// </summary>
    /// <remarks>
    /// Building the application runs its modules' <see cref="IApplicationModule.Initialize"/> and
    /// <see cref="IConfigurationApplicationModule.Setup"/>, makes the configuration read-only, builds
    /// the services and then runs the modules' <see cref="IConfigurationApplicationModule.Started"/>.
    /// </remarks>
    public sealed class ConfigurationApplication : IConfigurationApplication, IDisposable
    {
        private readonly ConfigurationApplicationConfiguration configuration;
        private readonly IConfigurationApplicationModule[] modules;
        private readonly ModelMetadata model;
        private readonly ServiceProvider services;

        /// <summary>
        /// Builds and starts the application.
        /// </summary>
        /// <param name="configuration">
        /// The configuration of the application, usually from
        /// <see cref="ConfigurationApplicationConfiguration.CreateDefaultConfiguration()"/> with the
        /// host's <see cref="IConfiguration"/> registered (connection string "ConfigurationRepository" or
        /// "DefaultEm2sRepository"). It is read-only once the application is built.
        /// </param>
        /// <exception cref="ArgumentNullException"><paramref name="configuration"/> is <see langword="null"/>.</exception>
        public ConfigurationApplication(ConfigurationApplicationConfiguration configuration)
        {
            ValidationHelper.IsNotNull(configuration, nameof(configuration));

            this.configuration = configuration;

            // Modules are created in registration order and called in that order at each stage; a
            // module registered by type needs a public parameterless constructor.
            this.modules = configuration.Modules
                .Select(module => (IConfigurationApplicationModule)(module.Instance ?? Activator.CreateInstance(module.Type)))
                .ToArray();

            var initializationContext = new EntityApplicationModuleInitializationContext(configuration);
            foreach (var module in this.modules)
            {
                module.Initialize(initializationContext);
            }

            var setup = new ConfigurationApplicationModuleSetup(configuration);
            foreach (var module in this.modules)
            {
                module.Setup(setup);
            }

            configuration.Freeze();

            // The model is not the process-wide ModelMetadata.Current, so several applications can
            // run side by side.
            this.model = new ModelMetadata(configuration.ObjectsType.Concat(configuration.SingletonEntityTypes).Distinct(), false);
            this.services = this.CreateServices().BuildServiceProvider();

            TextGeometryServiceProvider.Instance = this.services.GetRequiredService<ITextGeometryServices>();

            var startedContext = new ConfigurationApplicationModuleStartedContext(this);
            foreach (var module in this.modules)
            {
                module.Started(startedContext);
            }
        }

        /// <summary>
        /// Gets the site on which the application runs: the local site, the only one on which a
        /// configuration can be created.
        /// </summary>
        public SiteApplication Site => SiteApplication.Default;

        /// <summary>
        /// Gets the version of the application, written into and checked against exported
        /// configurations.
        /// </summary>
        public Version Version => typeof(ConfigurationApplication).Assembly.GetName().Version;

        /// <summary>
        /// Gets the model of the registered object and singleton entity types.
        /// </summary>
        public IModelMetadata Model => this.model;

        /// <summary>
        /// Gets the manager of the configuration versions.
        /// </summary>
        public IConfigurationVersionManager VersionManager => this.services.GetRequiredService<IConfigurationVersionManager>();

        /// <summary>
        /// Gets the factory of the repositories of a version's entities.
        /// </summary>
        public IConfigurationRepositoriesFactory RepositoriesFactory => this.services.GetRequiredService<IConfigurationRepositoriesFactory>();

        /// <summary>
        /// Gets the registered modules.
        /// </summary>
        public ReadOnlyCollection<ApplicationModuleInfo> Modules => this.configuration.Modules;

        /// <summary>
        /// Gets a service of the application.
        /// </summary>
        /// <param name="serviceType">The type of the service.</param>
        /// <returns>The service, or <see langword="null"/> when none is registered.</returns>
        public object TryGetService(Type serviceType)
        {
            return this.services.GetService(serviceType);
        }

        /// <summary>
        /// Stops the application: releases its services and its disposable modules.
        /// </summary>
        public void Dispose()
        {
            this.services.Dispose();

            foreach (var module in this.modules.OfType<IDisposable>())
            {
                module.Dispose();
            }
        }

        /// <summary>
        /// The application's own services first, then the configuration's registrations, which
        /// replace them contract by contract.
        /// </summary>
        private ServiceCollection CreateServices()
        {
            var services = new ServiceCollection();

            services.AddOptions();
            services.AddLogging();
            services.AddFeatureManagement();
            // Feature flags are read where the project's own feature checks read them.
            services.AddSingleton<IFeatureDefinitionProvider>(provider => new ConfigurationFeatureDefinitionProvider(
                provider.GetRequiredService<IConfiguration>().GetSection(FeatureManagementConstants.FeaturesSectionKey))
            {
                RootConfigurationFallbackEnabled = true,
            });

            services.AddSingleton<IConfigurationApplication>(this);
            services.AddSingleton(this.configuration);
            services.AddSingleton<IModelMetadata>(this.model);
            services.AddSingleton<ConfigurationVersionCache>();
            services.AddScoped<IConfigurationVersionRepository, SqlConfigurationVersionRepository>();
            services.AddSingleton<ITextGeometryServices, TextGeometryServices>();
            services.AddSingleton<IInternalEventBus, InternalEventBus>();
            services.AddSingleton<IConfigurationUserIdentityProvider>(provider => new DefaultConfigurationUserIdentityProvider(provider.GetService<IHttpContextAccessor>()));
            // In stateless mode, saving or deleting a time series writes its dependencies in a scope
            // of the version.
            services.AddScoped<IScopedApplicationContext, ScopedApplicationContext>();
            services.AddScoped<ITimeSeriesDependenciesRepository, SqlTimeSeriesDependenciesRepository>();

            // The version manager reads the validators and auto-configurators as enumerations, in
            // registration order.
            foreach (Type validatorType in this.configuration.ConfigurationVersionValidators)
            {
                services.AddSingleton(typeof(IConfigurationVersionValidator), validatorType);
            }

            foreach (Type autoConfiguratorType in this.configuration.AutoConfigurators)
            {
                services.AddSingleton(typeof(IConfigurationVersionAutoConfigurator), autoConfiguratorType);
            }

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

            return services;
        }
    }
}
