namespace FendaVia.Em2s.Execution
{
	/// <summary>Provides extensions methods for execution manager that represents manager used to operate with <see cref="IExecutionApplication"/> methods.</summary>
	public static class ExecutionManagerExtensions
	{
		/// <summary>Load new simulation. If other simulation is already loaded, it is stopped.</summary>
		/// <param name="manager">A <see cref="IExecutionManager"/> interface. This argument cannot be <see langword="null"/>.</param>
		/// <param name="simulation">A simulation object. This argument cannot be <see langword="null"/>.</param>
		/// <param name="options">An simulation load options, or <see langword="null"/> to use default options.</param>
		public static void LoadSimulation(this IExecutionManager manager, Simulation simulation, SimulationLoadOptions options = null)
		{
			ValidationHelper.IsNotNull(manager, "manager");
			ValidationHelper.IsNotNull(simulation, "simulation");

			// A null options argument is replaced with a fresh default instance, so the manager
			// never receives null.
			manager.LoadSimulation(simulation, options ?? new SimulationLoadOptions());
		}
	}
}
