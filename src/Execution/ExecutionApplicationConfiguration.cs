namespace FendaVia.Em2s.Execution
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics;
	using System.Diagnostics.Contracts;
	using System.Linq;
	using FendaVia.Em2s.Configuration;
	using FendaVia.Em2s.Diagnostics;
	using FendaVia.Em2s.TimeSeries;

	/// <summary>Represents configuration of <see cref="IExecutionApplication"/>.</summary>
	public sealed class ExecutionApplicationConfiguration : EntityApplicationConfigurationBase, IModularApplicationConfiguration, IEntityStoreServiceRegistration
	{
		/// <summary>
		/// The site is fixed at construction; every registration below is recorded against it and
		/// nothing here replaces it later.
		/// </summary>
		private readonly SiteApplication site;
		private readonly List<ApplicationModuleInfo> modules;
		/// <summary>
		/// Read-only wrappers are built once over the backing lists, so callers see later
		/// registrations through the same collection object but cannot add or remove entries
		/// themselves.
		/// </summary>
		private readonly ReadOnlyCollection<ApplicationModuleInfo> modulesCollection;
		private readonly List<ApplicationServiceConfiguration> entityStoreServicesType;
		private readonly ReadOnlyCollection<ApplicationServiceConfiguration> entityStoreServicesTypeCollection;
		private readonly List<WebServiceDescription> entityStoreWebServices;
		private readonly ReadOnlyCollection<WebServiceDescription> entityStoreWebServicesCollection;
		/// <summary>
		/// Stays null until RegisterConfigurationRepository is called; the default configuration
		/// always sets it.
		/// </summary>
		private Type configurationRepositoryType;
		private TraceSource traceSource;

		/// <summary>Initializes a new instance of the <see cref="ExecutionApplicationConfiguration"/> class with specified site.</summary>
		/// <param name="site">Site instance. This argument cannot be <see langword="null"/>.</param>
		public ExecutionApplicationConfiguration(SiteApplication site)
		{
			// Rejects a null site before any list is built, so a half-built configuration is never
			// returned.
			ValidationHelper.IsNotNull(site, "site");

			this.site = site;
			this.entityStoreServicesType = new List<ApplicationServiceConfiguration>();
			this.entityStoreServicesTypeCollection = new ReadOnlyCollection<ApplicationServiceConfiguration>(this.entityStoreServicesType);
			this.modules = new List<ApplicationModuleInfo>();
			this.modulesCollection = new ReadOnlyCollection<ApplicationModuleInfo>(this.modules);
			this.entityStoreWebServices = new List<WebServiceDescription>();
			this.entityStoreWebServicesCollection = new ReadOnlyCollection<WebServiceDescription>(this.entityStoreWebServices);
			// Starts on the shared execution trace source; the setter may swap it only while
			// CheckObjectState allows changes.
			this.traceSource = ExecutionApplicationTrace.Source;
		}

		/// <summary>Gets a site instance.</summary>
		/// <value>
		/// The <see cref="SiteApplication"/> instance that represents site.
		/// </value>
		public SiteApplication Site
		{
			get
			{
				return this.site;
			}
		}

		/// <summary>Gets a read-only collection of application modules.</summary>
		/// <value>
		/// A <see cref="ReadOnlyCollection{ApplicationModuleInfo}"/> instance that contains application modules.
		/// </value>
		public ReadOnlyCollection<ApplicationModuleInfo> Modules
		{
			get
			{
				return this.modulesCollection;
			}
		}

		/// <summary>Gets a data storage repository type.</summary>
		/// <value>
		/// A <see cref="Type"/> object that represents configuration repository type.
		/// </value>
		public Type ConfigurationRepositoryType
		{
			get
			{
				return this.configurationRepositoryType;
			}
		}

		/// <summary>Gets a collection of entity store services types.</summary>
		/// <value>
		/// A <see cref="ReadOnlyCollection{T}"/> generic collection that represents entity store services types. This property never returns <see langword="null"/>.
		/// </value>
		public ReadOnlyCollection<ApplicationServiceConfiguration> EntityStoreServicesType
		{
			get
			{
				return this.entityStoreServicesTypeCollection;
			}
		}

		/// <summary>Gets a collection of entity store web services descriptions.</summary>
		/// <value>
		/// A <see cref="ReadOnlyCollection{T}"/> generic collection that contains all entity store web services description. This property never returns <see langword="null"/>.
		/// </value>
		public ReadOnlyCollection<WebServiceDescription> EntityStoreWebServices
		{
			get
			{
				return this.entityStoreWebServicesCollection;
			}
		}

		/// <summary>Gets or sets a trace source object.</summary>
		/// <value>
		/// A <see cref="TraceSource"/> object that represents a tracing object.
		/// </value>
		public TraceSource TraceSource
		{
			get
			{
				return this.traceSource;
			}
			set
			{
				ValidationHelper.IsNotNull(value, "value");

				// The value is checked before the state check, so a null value fails as an
				// argument error even once the configuration no longer accepts changes.
				this.CheckObjectState();
				this.traceSource = value;
			}
		}

		/// <summary>Gets a readonly collection of configuration modules</summary>
		/// <value>
		/// A <see cref="ReadOnlyCollection{T}"/> object that represents configuration modules.
		/// </value>
		internal ReadOnlyCollection<ApplicationModuleInfo> ModulesInternal
		{
			get
			{
				return this.modulesCollection;
			}
		}

		/// <summary>Create a default application configuration on the local site.</summary>
		/// <returns>A <see cref="ExecutionApplicationConfiguration"/> instance.</returns>
		public static ExecutionApplicationConfiguration CreateDefaultConfiguration()
		{
			return CreateDefaultConfiguration(SiteApplication.Default);
		}

		/// <summary>Create a default application configuration.</summary>
		/// <param name="site">A <see cref="SiteApplication"/> instance. This argument cannot be <see langword="null"/>.</param>
		/// <returns>A <see cref="ExecutionApplicationConfiguration"/> instance.</returns>
		public static ExecutionApplicationConfiguration CreateDefaultConfiguration(SiteApplication site)
		{
			ValidationHelper.IsNotNull(site, "site");
			// A site that is still new is refused; the default configuration needs an existing
			// site.
			ValidationHelper.IsFalse<ArgumentException>(site.IsNew, "IsNew");

			ExecutionApplicationConfiguration configuration = new ExecutionApplicationConfiguration(site);

			// Registers default services
			configuration.RegisterService<IConfigurationVersionManager, ConfigurationVersionManager>();
			// Each of these goes through the overridden RegisterService, so any of these contracts
			// already held as an entity store service would throw here.
			configuration.RegisterService<IExecutionRepositoriesFactory, ExecutionRepositoriesFactory>();
			configuration.RegisterService<ISimulationManager, SimulationManager>();
			configuration.RegisterService<IEntityExtensionService, EntityExtensionServiceExecution>();
			configuration.RegisterService<IConfigurationRepositoriesFactory, LegacyConfigurationRepositoriesFactory>();
			configuration.RegisterService<ISchedulerEngineFactory, TaskSchedulerEngineFactory>();
			configuration.RegisterService<ITimeService, TimeService>();
			configuration.RegisterService<IEnvironment, DefaultEnvironment>();
			configuration.RegisterService<ITaskInstanceFactory, TaskInstanceFactory>();
			// Schedules the task entities of the configuration when the simulation starts.
			configuration.RegisterService<TaskEntitiesService>();
			// The purge service is placed in the entity store list, not the application list; the
			// two lists must never share a contract type.
			configuration.RegisterEntityStoreService<ITimeSeriesPurgeService, TimeSeriesPurgeService>();

			// Registers engine configuration repository
			configuration.RegisterConfigurationRepository<ConfigurationRepository>();

			return configuration;
		}

		/// <summary>Registers an entity store service.</summary>
		/// <param name="contractType">A <see cref="Type"/> object that represents a contract type. This argument cannot be <see langword="null"/>.</param>
		/// <param name="implementationType">A <see cref="Type"/> object that represents an implementation type. This argument cannot be <see langword="null"/>.</param>
		public void RegisterEntityStoreService(Type contractType, Type implementationType)
		{
			ValidationHelper.IsNotNull(contractType, "contractType");
			ValidationHelper.IsNotNull(implementationType, "implementationType");
			// The contract must be an interface unless the implementation is registered as its own
			// contract; a concrete base class as contract is refused.
			ContractReboot.Requires<ArgumentException>(contractType == implementationType || contractType.IsInterface, null);
			// Guards the assignability the container relies on, so a wrong implementation fails at
			// registration rather than at resolution.
			ContractReboot.Requires<ArgumentException>(contractType.IsAssignableFrom(implementationType), null);

			this.CheckObjectState();
			this.RegisterEntityStoreServiceInternal(contractType, implementationType);
		}

		/// <summary>Registers an entity store service.</summary>
		/// <param name="contractType">A <see cref="Type"/> object that represents a contract type. This argument cannot be <see langword="null"/>.</param>
		/// <param name="instance">An instance of entity store service. This argument cannot be <see langword="null"/>.</param>
		public void RegisterEntityStoreService(Type contractType, object instance)
		{
			ValidationHelper.IsNotNull(contractType, "contractType");
			ValidationHelper.IsNotNull(instance, "instance");
			// Same rules as the type overload, tested against the runtime type of the instance.
			ContractReboot.Requires<ArgumentException>(contractType == instance.GetType() || contractType.IsInterface, null);
			ContractReboot.Requires<ArgumentException>(contractType.IsAssignableFrom(instance.GetType()), null);

			this.CheckObjectState();
			this.RegisterEntityStoreServiceInternal(contractType, instance);
		}

		/// <inheritdoc />
		public override void RegisterService(Type contractType, Type implementationType)
		{
			// An application service may not reuse a contract already taken by an entity store
			// service; the reverse check sits in RegisterEntityStoreServiceInternal.
			if (this.entityStoreServicesType.Any(item => item.ContractType == contractType))
			{
				throw new ArgumentException(ExecutionResources.ApplicationServiceAlreadyRegisteredAsEntityStoreService.FormatCurrentUICulture(contractType.Name), "contractType");
			}

			base.RegisterService(contractType, implementationType);
		}

		/// <summary>Registers a web service description.</summary>
		/// <param name="factory">A <see cref="IWebServiceFactory"/> object. This argument cannot be <see langword="null"/>.</param>
		/// <param name="hostFactory">A <see cref="IWebServiceHostFactory"/> object. This argument cannot be <see langword="null"/>.</param>
		/// <exception cref="ArgumentException"><paramref name="factory"/> is already registered with different <paramref name="hostFactory"/> object.</exception>
		public void RegisterEntityStoreWebService(IWebServiceFactory factory, IWebServiceHostFactory hostFactory)
		{
			ValidationHelper.IsNotNull(factory, "factory");
			ValidationHelper.IsNotNull(hostFactory, "hostFactory");

			this.CheckObjectState();

			// Checks if a specified factory has been registered
			WebServiceDescription webService = this.entityStoreWebServices.SingleOrDefault(webService2 => webService2.Factory == factory);

			if (webService != null)
			{
				// Factory has been registered. Checks if this a same host factory
				if (webService.HostFactory != hostFactory)
				{
					throw new ArgumentException(ExecutionResources.WebServiceFactoryAlreadyRegisteredWithDifferentHost, "hostFactory");
				}
			}
			else
			{
				// Registers new web service
				this.entityStoreWebServices.Add(new WebServiceDescription(factory, hostFactory));
			}
		}

		/// <summary>Registers an application module.</summary>
		/// <param name="name">Name of application module. This argument cannot be <see langword="null"/>, empty, or consist only of white-space characters.</param>
		/// <param name="type">Type of application module. This argument cannot be <see langword="null"/>.</param>
		/// <exception cref="ArgumentException"><paramref name="name"/> or <paramref name="type"/> is empty or invalid.</exception>
		/// <exception cref="InvalidOperationException">Application module with the same name has already been registered.</exception>
		public void RegisterModule(string name, Type type)
		{
			ValidationHelper.IsNotNullOrWhiteSpace(name, "name");
			ValidationHelper.IsNotNull(type, "type");
			// Only classes are accepted, since the module manager instantiates the type through
			// Activator.CreateInstance.
			ContractReboot.Requires<ArgumentException>(type.IsClass, null);

			if (!typeof(IExecutionApplicationModule).IsAssignableFrom(type))
			{
				throw new ArgumentException(ExecutionResources.ModuleHaveToImplementsIExecutionApplicationModuleInterface.FormatCurrentUICulture(type.Name), "type");
			}

			this.CheckObjectState();

			// Names compare with ordinal case-sensitive equality, so "Grid" and "grid" register as
			// two modules.
			if (this.modules.Any(module => module.Name == name))
			{
				throw new InvalidOperationException(ConfigurationResources.ModuleAlreadyRegistered.FormatCurrentUICulture(name));
			}

			this.modules.Add(new ApplicationModuleInfo(name, type));
		}

		/// <summary>Registers a configuration module.</summary>
		/// <param name="name">Alias name of configuration module. This argument cannot be <see langword="null"/>, empty or consist only of white-space characters.</param>
		/// <param name="instance">An object that represents module instance. This argument cannot be <see langword="null"/>.</param>
		/// <exception cref="InvalidOperationException">Configuration module with the same name has already been registered.</exception>
		public void RegisterModule(string name, object instance)
		{
			ValidationHelper.IsNotNullOrWhiteSpace(name, "name");
			ValidationHelper.IsNotNull(instance, "instance");

			if (!(instance is IExecutionApplicationModule))
			{
				throw new ArgumentException(ExecutionResources.ModuleHaveToImplementsIExecutionApplicationModuleInterface.FormatCurrentUICulture(instance.GetType().Name), "instance");
			}

			this.CheckObjectState();

			if (this.modules.Any(module => module.Name == name))
			{
				throw new InvalidOperationException(ConfigurationResources.ModuleAlreadyRegistered.FormatCurrentUICulture(name));
			}

			// Cast through the execution module interface first; the type check above ensures the
			// cast cannot fail.
			this.modules.Add(new ApplicationModuleInfo(name, (IApplicationModule)(IExecutionApplicationModule)instance));
		}

		/// <summary>Registers configuration repository.</summary>
		/// <typeparam name="TConfigurationRepository">A type object that represents configuration repository. This type have to implements <see cref="IConfigurationRepository"/> interface.</typeparam>
		public void RegisterConfigurationRepository<TConfigurationRepository>() where TConfigurationRepository : IConfigurationRepository
		{
			this.CheckObjectState();

			// A later call replaces the earlier type; only one configuration repository type is
			// kept.
			this.configurationRepositoryType = typeof(TConfigurationRepository);
		}

		/// <summary>Registers an entity store service.</summary>
		/// <param name="contractType">A <see cref="Type"/> object that represents a contract type. This argument cannot be <see langword="null"/>.</param>
		/// <param name="implementationType">A <see cref="Type"/> object that represents an implementation type. This argument cannot be <see langword="null"/>.</param>
		private void RegisterEntityStoreServiceInternal(Type contractType, Type implementationType)
		{
			// Checks if the registered contract type hasn't been already registered as an application service
			if (this.ServicesType.Any(item => item.ContractType == contractType))
			{
				throw new ArgumentException(ExecutionResources.EntityStoreServiceRegisteredAsApplicationService.FormatCurrentUICulture(contractType.Name), "contractType");
			}

			// Checks if the registered contract type has been already registered as an entity store service
			int index = this.entityStoreServicesType.FindIndex(c => c.ContractType == contractType);

			// Re-registering a contract replaces the entry in place, keeping its original position
			// in the list.
			if (index > -1)
			{
				// A service registered with specified contract type is registered again, overwrite it
				this.entityStoreServicesType[index] = new ApplicationServiceConfiguration(contractType, implementationType);
			}
			else
			{
				// A new service
				this.entityStoreServicesType.Add(new ApplicationServiceConfiguration(contractType, implementationType));
			}
		}

		/// <summary>Registers an entity store service.</summary>
		/// <param name="contractType">A <see cref="Type"/> object that represents a contract instance. This argument cannot be <see langword="null"/>.</param>
		/// <param name="instance">An object that represents a service instance. This argument cannot be <see langword="null"/>.</param>
		private void RegisterEntityStoreServiceInternal(Type contractType, object instance)
		{
			// Checks if the registered contract type hasn't been already registered as an application service
			if (this.ServicesType.Any(item => item.ContractType == contractType))
			{
				throw new ArgumentException(ExecutionResources.EntityStoreServiceRegisteredAsApplicationService.FormatCurrentUICulture(contractType.Name), "contractType");
			}

			// Checks if the registered contract type has been already registered as an entity store service
			int index = this.entityStoreServicesType.FindIndex(c => c.ContractType == contractType);

			// Checks if selected service allows to use multiple instances of a service
			if (index > -1)
			{
				// Options instances are merged into the aggregator created at first registration
				// instead of replacing it.
				IDelegateConfigurableOptions hasDelegateConfigurableOptions = instance as IDelegateConfigurableOptions;

				if (hasDelegateConfigurableOptions != null)
				{
					((IDelegateConfigurableOptionsAggregator)this.entityStoreServicesType[index].Instance).Add(hasDelegateConfigurableOptions);
				}
				else
				{
					// A service registered with specified contract type is registered again, overwrite it
					this.entityStoreServicesType[index] = new ApplicationServiceConfiguration(contractType, instance);
				}
			}
			else
			{
				// Checks if selected instance allows to aggregate multiple instances of that service
				IDelegateConfigurableOptions hasDelegateConfigurableOptions = instance as IDelegateConfigurableOptions;

				if (hasDelegateConfigurableOptions != null)
				{
					// The first options instance is stored as an aggregator it creates, so later
					// options for the same contract can be added to it.
					this.entityStoreServicesType.Add(new ApplicationServiceConfiguration(contractType, hasDelegateConfigurableOptions.CreateAggregator()));
				}
				else
				{
					// A new service
					this.entityStoreServicesType.Add(new ApplicationServiceConfiguration(contractType, instance));
				}
			}
		}
	}
}
