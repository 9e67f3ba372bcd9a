namespace FendaVia.Em2s.Execution
{
	using System;

	/// <summary>Represents context for <see cref="IExecutionApplicationModule"/> and <see cref="IExecutionApplicationService"/> after configuration sets have been loaded into memory for current simulation.</summary>
	internal sealed class ExecutionApplicationLoadingContext : IExecutionApplicationModuleLoadingContext, IExecutionApplicationServiceLoadingContext, ISimulationLoadingContext
	{
		/// <summary>Initializes a new instance of the <see cref="ExecutionApplicationLoadingContext"/> class with specified application, simulation.</summary>
		/// <param name="application">An <see cref="IExecutionApplication"/> object that represents execution application. This argument cannot be <see langword="null"/>.</param>.
		/// <param name="simulation">A <see cref="Simulation"/> object that represents simulation. This argument cannot be <see langword="null"/>.</param>
		/// <param name="entities">An <see cref="ReadOnlyEntitySet"/> object that represents initialized readonly entity set.</param>
		public ExecutionApplicationLoadingContext(IExecutionApplication application, Simulation simulation, ReadOnlyEntitySet entities)
		{
			ValidationHelper.IsNotNull(application, "application");
			ValidationHelper.IsNotNull(simulation, "simulation");

			this.Application = application;
			this.Simulation = simulation;
			// Entities is not null-checked, unlike the application and simulation, so a null
			// entity set is passed through as is.
			this.Entities = entities;
			// The time service is resolved once here; the entity store is not offered at this
			// stage, only the loaded entity set.
			this.TimeService = application.GetService<ITimeService>();
		}

		/// <inheritdoc />
		public IExecutionApplication Application
		{
			get;
		}

		/// <inheritdoc />
		public ReadOnlyEntitySet Entities
		{
			get;
		}

		/// <inheritdoc />
		public Simulation Simulation
		{
			get;
		}

		/// <inheritdoc />
		public ITimeService TimeService
		{
			get;
		}

		/// <inheritdoc />
		public object TryGetService(Type serviceType)
		{
			// Delegates to the application as service provider on every call, with no caching.
			return this.Application.TryGetService(serviceType);
		}
	}
}
