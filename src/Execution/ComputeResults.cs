using System.Collections.ObjectModel;
using System.Threading;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// The results of a computation.
/// </summary>
public sealed class ComputeResults
{
    private readonly ReadOnlyCollection<ComputeManagerFaultedTimeSeries> faultedTimeSeries;
    private readonly ReadOnlyCollection<ComputeManagerComputedTimeSeries> computedTimeSeries;

    /// <summary>
    /// Initializes a new instance of the <see cref="ComputeResults"/> class.
    /// </summary>
    public ComputeResults(IReadOnlyList<ComputeManagerFaultedTimeSeries> faultedTimeSeries, IReadOnlyList<ComputeManagerComputedTimeSeries> computedTimeSeries)
    {
        // The lists are copied into read-only collections, so callers cannot change the results
        // afterwards.
        this.faultedTimeSeries = faultedTimeSeries.ToReadOnlyCollection();
        this.computedTimeSeries = computedTimeSeries.ToReadOnlyCollection();
    }

    /// <summary>
    /// Gets the details about time series in error during the computation.
    /// </summary>
    public ReadOnlyCollection<ComputeManagerFaultedTimeSeries> FaultedTimeSeries
    {
        get
        {
            return this.faultedTimeSeries;
        }
    }

    /// <summary>
    /// Gets details about computed time series during the computation.
    /// </summary>
    public ReadOnlyCollection<ComputeManagerComputedTimeSeries> ComputedTimeSeries
    {
        get
        {
            return this.computedTimeSeries;
        }
    }

    /// <summary>
    /// True only when no series faulted; an empty computed list still counts as success.
    /// </summary>
    public bool IsSucceeded
    {
        get
        {
            if (this.faultedTimeSeries.Count == 0)
            {
                return true;
            }

            return false;
        }
    }

    public void ThrowIfComputationCancelled(CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
    }
}
