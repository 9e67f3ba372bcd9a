namespace FendaVia.Em2s.Execution
{
	using FendaVia.Em2s.Configuration;

	/// <summary>Provides functionality to create a repositories for an execution application.</summary>
	public sealed class ExecutionRepositoriesFactory : IExecutionRepositoriesFactory
	{
		private readonly IExecutionApplication application;

		/// <summary>Initializes a new instance of the <see cref="ExecutionRepositoriesFactory"/> class with the specified application and configuration.</summary>
		/// <param name="application">    An application object. This argument cannot be <see langword="null"/>.</param>
		/// <param name="configuration">  A configuration object. This argument cannot be <see langword="null"/>.</param>
		public ExecutionRepositoriesFactory(IExecutionApplication application, ExecutionApplicationConfiguration configuration)
		{
			ValidationHelper.IsNotNull(application, "application");
			// The configuration is validated but not kept; only the application is stored.
			ValidationHelper.IsNotNull(configuration, "configuration");

			this.application = application;
		}

		/// <summary>Gets an application object specified in constructor.</summary>
		/// <value>
		/// An <see cref="IExecutionApplication"/> interface that represents an application object.
		/// </value>
		public IExecutionApplication Application
		{
			get
			{
				return this.application;
			}
		}

		/// <inheritdoc />
		public IExecutionRepository CreateExecutionRepository(Simulation simulation)
		{
			ValidationHelper.IsNotNull(simulation, "simulation");

			// A new repository is built on every call; nothing is cached per simulation.
			return new ExecutionRepository(this.application, simulation);
		}

		/// <inheritdoc />
		public IConfigurationRepository CreateConfigurationRepository(ConfigurationVersion version)
		{
			ValidationHelper.IsNotNull(version, "version");

			// Resolved on each call, so the configuration repositories factory registered at that
			// time is the one used.
			return this.application.GetService<IConfigurationRepositoriesFactory>().CreateConfigurationRepository(version);
		}
	}
}
