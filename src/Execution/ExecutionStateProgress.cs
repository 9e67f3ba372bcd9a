using System.Diagnostics.Contracts;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// Represents the execution state progress.
/// </summary>
public sealed class ExecutionStateProgress
{
    /// <summary>
    /// The progress.
    /// </summary>
    private readonly Progress progress;

    /// <summary>
    /// Initializes a new instance of the ExecutionStateProgress class.
    /// </summary>
    public ExecutionStateProgress()
    {
        this.progress = new Progress();
    }

    /// <summary>
    /// Gets the progress value.
    /// </summary>
    public decimal Value => this.progress.Value;

    /// <summary>
    /// Gets the name of the operation.
    /// </summary>
    public string Operation => this.progress.Operation;

    /// <summary>
    /// Report value of progression.
    /// </summary>
    /// <param name="value">The progression.</param>
    /// <param name="operation">The name of the operation.</param>
    internal void Report(decimal? value, string operation)
    {
        // The value must lie between 0 and 1 inclusive, so half done is 0.5, not 50; null passes
        // the range check, so a report may carry only an operation name.
        ValidationHelper.IsBetween<decimal>(value, 0.0m, 1.0m, null);
        this.progress.Report(value, operation);
    }
}
