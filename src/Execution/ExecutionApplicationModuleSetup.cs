namespace FendaVia.Em2s.Execution
{
	using System;
	using System.Diagnostics.Contracts;

	/// <summary>Allows to setup an application module.</summary>
	public sealed class ExecutionApplicationModuleSetup : EntityApplicationModuleConfigurationBase, IEntityStoreServiceRegistration
	{
		private readonly ExecutionApplicationConfiguration configuration;

		/// <summary>Initializes a new instance of the <see cref="ExecutionApplicationModuleSetup"/> class with specified execution application configuration.</summary>
		/// <param name="configuration">  A configuration object. This argument cannot be <see langword="null"/>.</param>
		public ExecutionApplicationModuleSetup(ExecutionApplicationConfiguration configuration)
			: base(configuration)
		{
			// The base constructor runs before this null check, so a null configuration may fail
			// there first.
			ValidationHelper.IsNotNull(configuration, "configuration");

			this.configuration = configuration;
		}

		/// <summary>Registers an entity store service.</summary>
		/// <param name="contractType">   A <see cref="Type"/> object that represents a contract type. This argument cannot be <see langword="null"/>.</param>
		/// <param name="implementationType">A <see cref="Type"/> object that represents an implementation type. This argument cannot be <see langword="null"/>.</param>
		public void RegisterEntityStoreService(Type contractType, Type implementationType)
		{
			ValidationHelper.IsNotNull(contractType, "contractType");
			ValidationHelper.IsNotNull(implementationType, "implementationType");
			// Repeats the checks of the configuration so a wrong argument is reported at the
			// module's call site.
			ContractReboot.Requires<ArgumentException>(contractType == implementationType || contractType.IsInterface, null);
			ContractReboot.Requires<ArgumentException>(contractType.IsAssignableFrom(implementationType), null);

			this.configuration.RegisterEntityStoreService(contractType, implementationType);
		}

		/// <summary>Registers an entity store service.</summary>
		/// <param name="contractType">   A <see cref="Type"/> object that represents a contract type. This argument cannot be <see langword="null"/>.</param>
		/// <param name="instance">       An instance of entity store service. This argument cannot be <see langword="null"/>.</param>
		public void RegisterEntityStoreService(Type contractType, object instance)
		{
			ValidationHelper.IsNotNull(contractType, "contractType");
			ValidationHelper.IsNotNull(instance, "instance");
			ContractReboot.Requires<ArgumentException>(contractType == instance.GetType() || contractType.IsInterface, null);
			ContractReboot.Requires<ArgumentException>(contractType.IsAssignableFrom(instance.GetType()), null);

			// Forwarding to the public method also applies the configuration's state check, so
			// modules cannot register once it is locked.
			this.configuration.RegisterEntityStoreService(contractType, instance);
		}
	}
}
