/*
 * Shared state for one computation run: the execution context, the options, the dependency and
 * computation graphs, a per-time-series cache of data samples and a count of finished nodes. The
 * constructor picks the observed or forecast time series manager once from the options and
 * captures the constructing thread's cultures. ReportProgress is called per finished node; it
 * builds a localized message and reports completed against total graph nodes to both the state
 * info and the caller's progress sink.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;

using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution;

internal sealed class ComputeManagerContext
{
    private readonly IExecutionContext executionContext;
    private readonly CultureInfo uiCulture;
    private readonly CultureInfo culture;
    private readonly ComputeOptionsBase options;
    private readonly ITimeSeriesDependencyGraphInternal timeSeriesDependencyGraph;
    private readonly ComputationGraph computationGraph;
    private readonly ComputationStateInfo computationStateInfo;
    /// <summary>
    /// Holds one cache per time series, created on its first request through GetDataSamplesCache.
    /// </summary>
    private readonly ConcurrentDictionary<TimeSeriesBase, TimeSeriesComputeCache> dataSamplesCaches;
    private readonly IComputeManagerTimeSeriesManager timeSeriesManager;

    /// <summary>
    /// Number of nodes finished so far; each ReportProgress call increments it under
    /// completedNodeCountSyncRoot.
    /// </summary>
    private int computeCompletedNodeCount;
    private readonly object completedNodeCountSyncRoot = new();

    [SuppressMessage("Microsoft.Design", "CA1062:Arguments must be validated", Justification = "The ValidationHelper class validates the argument.")]
    public ComputeManagerContext(IExecutionContext executionContext, ComputeOptionsBase options, ITimeSeriesDependencyGraphInternal timeSeriesDependencyGraph, ComputationGraph computationGraph, ComputationStateInfo computationStateInfo)
    {
        ValidationHelper.IsNotNull(executionContext, nameof(executionContext));
        ValidationHelper.IsNotNull(options, nameof(options));
        ValidationHelper.IsNotNull(timeSeriesDependencyGraph, nameof(timeSeriesDependencyGraph));
        ValidationHelper.IsNotNull(computationGraph, nameof(computationGraph));
        ValidationHelper.IsNotNull(computationStateInfo, nameof(computationStateInfo));

        this.executionContext = executionContext;
        this.options = options;
        this.timeSeriesDependencyGraph = timeSeriesDependencyGraph;
        this.computationGraph = computationGraph;
        this.computationStateInfo = computationStateInfo;
        this.computeCompletedNodeCount = 0;

        // Captured here so that ReportProgress formats with these cultures, not with those of
        // whichever thread calls it.
        this.uiCulture = Thread.CurrentThread.CurrentUICulture;
        this.culture = Thread.CurrentThread.CurrentCulture;

        this.dataSamplesCaches = new ConcurrentDictionary<TimeSeriesBase, TimeSeriesComputeCache>();

        // A null Forecast selects observed data; otherwise samples are managed through the given
        // forecast.
        if (this.options.Forecast == null)
        {
            this.timeSeriesManager = new ObservedDataComputeManagerTimeSeriesManager();
        }
        else
        {
            this.timeSeriesManager = new ForecastDataComputeManagerTimeSeriesManager(this.options.Forecast);
        }
    }

    public IExecutionContext ExecutionContext
    {
        get
        {
            return this.executionContext;
        }
    }

    public ComputeOptionsBase Options
    {
        get
        {
            return this.options;
        }
    }

    public CancellationToken CancellationToken
    {
        get
        {
            return this.options.CancellationToken;
        }
    }

    public ComputationGraph ComputationGraph
    {
        get
        {
            return this.computationGraph;
        }
    }

    public ITimeSeriesDependencyGraphInternal TimeSeriesDependencyGraph
    {
        get
        {
            return this.timeSeriesDependencyGraph;
        }
    }

    public IComputeManagerTimeSeriesManager TimeSeriesManager
    {
        get
        {
            return this.timeSeriesManager;
        }
    }

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Argument verification is done by the TimeSeriesComputeNode class.")]
    public void ReportProgress(TimeSeriesComputeNode node)
    {
        lock (this.completedNodeCountSyncRoot)
        {
            this.computeCompletedNodeCount++;
        }

        // Only the node's first interval appears in the message, even when the node has several.
        FiniteIntervalTime interval = node.IntervalsTime.First();

        string status = node.Status.GetDisplayValue().GetValue(this.uiCulture);
        string messageFormat = ComputeManagerUIResources.ResourceManager.GetString("ReportProgressOperations", this.uiCulture);

        ITimeService timeService = this.executionContext.TimeService;
        // Both times are converted to local time by the execution context's time service and
        // written in the general short date/time pattern "g" of the captured culture.
        string startTime = TimeServiceExtensions.ConvertTimeToLocal(timeService, interval.Start).ToString("g", this.culture);
        string endTime = TimeServiceExtensions.ConvertTimeToLocal(timeService, interval.End).ToString("g", this.culture);

        // The resource format receives, in order, the time series full name, the start, the end
        // and the localized status.
        messageFormat = StringHelper.FormatInvariantCulture(messageFormat, node.TimeSeries.GetFullName(), startTime, endTime, status);

        // Both sinks get the same numbers, for example 3 of 10 once the third of ten graph nodes
        // has finished.
        ProgressExtensions.Report(this.computationStateInfo, this.computeCompletedNodeCount, this.computationGraph.Nodes.Count, messageFormat);
        ProgressExtensions.Report(this.options.Progress, this.computeCompletedNodeCount, this.computationGraph.Nodes.Count, messageFormat);
    }

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Argument verification is done by the ValidationHelper class.")]
    public TimeSeriesComputeCache GetDataSamplesCache(TimeSeriesBase timeSeries)
    {
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

        // The cache for a time series is created on the first request and receives this context;
        // later calls return the stored instance.
        return this.dataSamplesCaches.GetOrAdd(timeSeries, (timeSeriesToAdd) => new TimeSeriesComputeCache(timeSeriesToAdd, this));
    }
}
