/*
 * Bundles what a computation graph builder needs: the compute options, the time series dependency
 * graph and a task scheduler built once from the options' degree of parallelism. The constructor
 * null-checks both inputs, and all three values are then only read back.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution;

internal sealed class ComputationGraphBuilderOptions
{
    private readonly ComputeOptionsBase computeOptions;
    /// <summary>
    /// Created once per instance, so every caller reading TaskScheduler gets the same scheduler and
    /// the same concurrency limit.
    /// </summary>
    private readonly TaskScheduler taskScheduler;
    private readonly ITimeSeriesDependencyGraphInternal timeSeriesDependencyGraph;

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Argument verification is done by the ValidationHelper class.")]
    public ComputationGraphBuilderOptions(ComputeOptionsBase computeOptions, ITimeSeriesDependencyGraphInternal timeSeriesDependencyGraph)
    {
        ValidationHelper.IsNotNull(computeOptions, nameof(computeOptions));
        ValidationHelper.IsNotNull(timeSeriesDependencyGraph, nameof(timeSeriesDependencyGraph));

        this.computeOptions = computeOptions;
        this.timeSeriesDependencyGraph = timeSeriesDependencyGraph;

        // An unset MaxDegreeOfParallelism falls back to the processor count, for example 8 on an
        // eight-core machine.
        int maxDegreeOfParallelism = computeOptions.MaxDegreeOfParallelism.HasValue ? computeOptions.MaxDegreeOfParallelism.Value : Environment.ProcessorCount;
        this.taskScheduler = new LimitedConcurrencyLevelTaskScheduler(maxDegreeOfParallelism);
    }

    public ComputeOptionsBase ComputeOptions
    {
        get
        {
            return this.computeOptions;
        }
    }

    public TaskScheduler TaskScheduler
    {
        get
        {
            return this.taskScheduler;
        }
    }

    public ITimeSeriesDependencyGraphInternal TimeSeriesDependencyGraph
    {
        get
        {
            return this.timeSeriesDependencyGraph;
        }
    }
}
