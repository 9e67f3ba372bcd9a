using System;
using System.Diagnostics.Contracts;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// Represents the execution state.
/// </summary>
public sealed class ExecutionStateInfo
{
    /// <summary>
    /// The execution state.
    /// </summary>
    private readonly ExecutionState state;

    /// <summary>
    /// The simulation. It can be null.
    /// </summary>
    private readonly Simulation simulation;

    /// <summary>
    /// The scheduler progress.
    /// </summary>
    private readonly SchedulerExecutionProgress schedulerProgress;

    /// <summary>
    /// The progress.
    /// </summary>
    private readonly ExecutionStateProgress progress;

    /// <summary>
    /// Initializes a new instance of the ExecutionStateInfo class.
    /// </summary>
    /// <param name="simulation">The simulation.</param>
    /// <param name="state">The state.</param>
    public ExecutionStateInfo(Simulation simulation, ExecutionState state)
        : this(simulation, state, null)
    {
        // These checks run after the chained constructors, so Running is rejected only after the
        // other constructor accepted it with a null progress, then this check throws.
        ValidationHelper.IsNotNull(simulation, nameof(simulation));
        ValidationHelper.IsDefined(state, nameof(state));
        // Running needs scheduler progress, which this overload cannot supply, and NothingLoaded
        // has its own factory method.
        ContractReboot.Requires<ArgumentException>(state != ExecutionState.Running && state != ExecutionState.NothingLoaded, null);
    }

    /// <summary>
    /// Initializes a new instance of the ExecutionStateInfo class.
    /// </summary>
    /// <param name="simulation">The simulation.</param>
    /// <param name="state">The state.</param>
    /// <param name="schedulerProgress">The scheduler progress.</param>
    public ExecutionStateInfo(Simulation simulation, ExecutionState state, SchedulerExecutionProgress schedulerProgress)
        : this(state)
    {
        ValidationHelper.IsNotNull(simulation, nameof(simulation));
        ValidationHelper.IsDefined(state, nameof(state));
        ValidationHelper.IsTrue<ArgumentException>(state != ExecutionState.NothingLoaded, nameof(state));
        // Running must carry scheduler progress; every other state may pass null.
        ContractReboot.Requires<ArgumentException>(state != ExecutionState.Running || schedulerProgress != null, null);

        this.simulation = simulation;
        this.schedulerProgress = schedulerProgress;
    }

    /// <summary>
    /// Initializes a new instance of the ExecutionStateInfo class.
    /// </summary>
    /// <param name="state">The state.</param>
    private ExecutionStateInfo(ExecutionState state)
    {
        // Only transitional states get a progress object; for NothingLoaded, Running and any other
        // state Progress stays null.
        ValidationHelper.IsDefined(state, nameof(state));

        this.state = state;

        switch (state)
        {
            case ExecutionState.Loading:
            case ExecutionState.Starting:
            case ExecutionState.Stopping:
                this.progress = new ExecutionStateProgress();
                break;
        }
    }

    /// <summary>
    /// Gets the state.
    /// </summary>
    public ExecutionState State => this.state;

    /// <summary>
    /// Gets the simulation. It can be null.
    /// </summary>
    public Simulation Simulation => this.simulation;

    /// <summary>
    /// Gets the scheduler progress.
    /// </summary>
    public SchedulerExecutionProgress SchedulerProgress => this.schedulerProgress;

    /// <summary>
    /// Gets the progress.
    /// </summary>
    public ExecutionStateProgress Progress => this.progress;

    /// <summary>
    /// Creates the nothing loaded state.
    /// </summary>
    /// <returns>The state.</returns>
    public static ExecutionStateInfo CreateNothingLoadedState()
    {
        // This is the only path that builds a state without a simulation, so Simulation is null
        // only for NothingLoaded.
        return new ExecutionStateInfo(ExecutionState.NothingLoaded);
    }
}
