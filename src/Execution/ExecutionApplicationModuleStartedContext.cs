namespace FendaVia.Em2s.Execution
{
	using System;

	/// <summary>Represents context for <see cref="IExecutionApplicationModule"/> after simulation process has been brought into a started state.</summary>
	internal sealed class ExecutionApplicationModuleStartedContext : IExecutionApplicationModuleStartedContext
	{
		private readonly IExecutionApplication application;
		private readonly IEntityStore entityStore;
		private readonly ITimeService timeService;
		private readonly Simulation simulation;

		/// <summary>Initializes a new instance of the <see cref="ExecutionApplicationModuleStartedContext"/> class with specified application and simulation.</summary>
		/// <param name="application">    An <see cref="IExecutionApplication"/> object that represents execution application. This argument cannot be <see langword="null"/>.</param>
		/// <param name="simulation">     A <see cref="Simulation"/> object that represents simulation. This argument cannot be <see langword="null"/>.</param>
		public ExecutionApplicationModuleStartedContext(IExecutionApplication application, Simulation simulation)
		{
			ValidationHelper.IsNotNull(application, "application");
			ValidationHelper.IsNotNull(simulation, "simulation");

			this.application = application;
			this.simulation = simulation;
			// Resolved once when the context is created; later changes to the application's
			// services are not reflected.
			this.entityStore = application.GetService<IEntityStore>();
			this.timeService = application.GetService<ITimeService>();
		}

		/// <inheritdoc />
		public IExecutionApplication Application
		{
			get
			{
				return this.application;
			}
		}

		/// <inheritdoc />
		public IEntityStore EntityStore
		{
			get
			{
				return this.entityStore;
			}
		}

		/// <inheritdoc />
		public Simulation Simulation
		{
			get
			{
				return this.simulation;
			}
		}

		/// <inheritdoc />
		public ITimeService TimeService
		{
			get
			{
				return this.timeService;
			}
		}

		/// <inheritdoc />
		public object TryGetService(Type serviceType)
		{
			// Falls through to the application's own lookup for any service the context does not
			// expose.
			return this.application.TryGetService(serviceType);
		}
	}
}
