/*
 * Logs a started, loaded or stopped operation for a simulation.
 */
namespace FendaVia.Em2s.Execution
{
    public interface IExecutionManagerLogger
    {
        void LogOperation(ExecutionSimulationOperationType operationType, Simulation simulation);
    }
}
