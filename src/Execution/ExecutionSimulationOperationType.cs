/*
 * Simulation operations passed to IExecutionManagerLogger: Started, Loaded and Stopped.
 */
namespace FendaVia.Em2s.Execution
{
    public enum ExecutionSimulationOperationType
    {
        Started,
        Loaded,
        Stopped
    }
}
