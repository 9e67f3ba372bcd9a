/*
 * Saves simulation info and returns an int, queries by criteria, and deletes simulations.
 */
namespace FendaVia.Em2s.Execution
{
    public interface ISimulationRepository
    {
        int Save(SimulationInfo simulation);
        SimulationInfo[] Get(SimulationCriteria query);
        void Delete(Simulation simulation);
    }
}
