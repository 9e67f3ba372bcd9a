/*
 * Disposable controller of simulation execution. LoadSimulation takes a simulation with options,
 * Start and Stop control running, and ExecutionStateChanged reports state changes. The state,
 * application, current context, entity store and started flag are readable.
 */
using System;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution
{
    public interface IExecutionManager : IDisposable
    {
        event EventHandler<ExecutionStateChangedEventArgs> ExecutionStateChanged;

        ExecutionStateInfo ExecutionState { get; }

        IExecutionApplication Application { get; }

        IExecutionContext CurrentContext { get; }

        IEntityStore EntityStore { get; }

        bool IsStarted { get; }

        void LoadSimulation(Simulation simulation, SimulationLoadOptions options);

        void Start();

        void Stop();
    }
}
