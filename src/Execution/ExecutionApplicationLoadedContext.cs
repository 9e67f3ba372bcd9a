namespace FendaVia.Em2s.Execution
{
	using System;

	/// <summary>Represents context for <see cref="IExecutionApplicationModule"/> and <see cref="IExecutionApplicationService"/> after configuration sets have been loaded into memory for current simulation.</summary>
	internal sealed class ExecutionApplicationLoadedContext : IExecutionApplicationModuleLoadedContext, IExecutionApplicationServiceLoadedContext
	{
		/// <summary>
		/// Services are fetched once in the constructor, so the context keeps the instances current
		/// at creation time.
		/// </summary>
		private readonly IExecutionApplication application;
		private readonly IEntityStore entityStore;
		private readonly ITimeService timeService;
		private readonly Simulation simulation;

		/// <summary>Initializes a new instance of the <see cref="ExecutionApplicationLoadedContext"/> class with specified application, simulation.</summary>
		/// <param name="application">An <see cref="IExecutionApplication"/> object that represents execution application. This argument cannot be <see langword="null"/>.</param>.
		/// <param name="simulation">A <see cref="Simulation"/> object that represents simulation. This argument cannot be <see langword="null"/>.</param>
		public ExecutionApplicationLoadedContext(IExecutionApplication application, Simulation simulation)
		{
			ValidationHelper.IsNotNull(application, "application");
			ValidationHelper.IsNotNull(simulation, "simulation");

			this.application = application;
			this.simulation = simulation;
			// Resolved eagerly; a service replaced in the application after this point is not seen
			// through this context.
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
			// Lookup goes to the application itself, so any of its services is reachable, not only
			// the cached ones.
			return this.application.TryGetService(serviceType);
		}
	}
}
