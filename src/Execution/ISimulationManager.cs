namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Adds, updates, deletes and queries simulations by criteria, and reads the default simulation
    /// or updates it from settings.
    /// </summary>
    public interface ISimulationManager
    {
        void Add(Simulation simulation);
        void Delete(Simulation simulation);
        void Update(Simulation simulation);
        Simulation[] Get(SimulationCriteria criteria);

        Simulation GetDefault();
        Simulation UpdateDefault(DefaultSimulationSettings settings);
    }
}
