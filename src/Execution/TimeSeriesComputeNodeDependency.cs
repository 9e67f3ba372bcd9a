using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution;

/// <summary>Dependency from a <see cref="TimeSeriesBase" /> (predecessor) to a <see cref="TimeSeriesComputeNode" /> (successor).</summary>
/// <remarks>Means that the predecessor needs(/requires) the successor.</remarks>
internal sealed class TimeSeriesComputeNodeDependency
{
    /// <summary>Predecessor <see cref="TimeSeriesBase" />.</summary>
    private readonly TimeSeriesBase predecessor;

    /// <summary>Successor <see cref="TimeSeriesComputeNode" />.</summary>
    private readonly TimeSeriesComputeNode successor;

    /// <summary>Dependent <see cref="ITimeSeriesObject" />.</summary>
    private readonly ITimeSeriesObject @object;

    /// <summary>Initializes a new instance of the <see cref="TimeSeriesComputeNodeDependency" /> class.</summary>
    /// <param name="predecessor"><see cref="predecessor" />.</param>
    /// <param name="successor"><see cref="successor" />.</param>
    /// <param name="object"><see cref="object" />.</param>
    public TimeSeriesComputeNodeDependency(TimeSeriesBase predecessor, TimeSeriesComputeNode successor, ITimeSeriesObject @object)
    {
        // All three references are required; the properties below return them without null checks.
        ValidationHelper.IsNotNull(predecessor, nameof(predecessor));
        ValidationHelper.IsNotNull(successor, nameof(successor));
        ValidationHelper.IsNotNull(@object, nameof(@object));
        this.predecessor = predecessor;
        this.successor = successor;
        this.@object = @object;
    }

    /// <summary>Predecessor <see cref="TimeSeriesBase" />.</summary>
    public TimeSeriesBase Predecessor => predecessor;

    /// <summary>Successor <see cref="TimeSeriesComputeNode" />.</summary>
    public TimeSeriesComputeNode Successor => successor;

    /// <summary>Dependent <see cref="ITimeSeriesObject" />.</summary>
    public ITimeSeriesObject Object => @object;
}
