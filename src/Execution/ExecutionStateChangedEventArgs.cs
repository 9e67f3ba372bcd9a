using System;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// Represents the execution state changed event data.
/// </summary>
public class ExecutionStateChangedEventArgs : EventArgs
{
    /// <summary>
    /// The execution state.
    /// </summary>
    private readonly ExecutionStateInfo executionState;

    /// <summary>
    /// Initializes a new instance of the ExecutionStateChangedEventArgs class.
    /// </summary>
    /// <param name="executionState">The execution state info.</param>
    public ExecutionStateChangedEventArgs(ExecutionStateInfo executionState)
    {
        // Null is rejected so handlers can always read ExecutionState without a null check.
        ValidationHelper.IsNotNull(executionState, nameof(executionState));

        this.executionState = executionState;
    }

    /// <summary>
    /// Gets the execution state.
    /// </summary>
    public ExecutionStateInfo ExecutionState => this.executionState;
}
