using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s.Data;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.Traces;
using Lordetro.Em2s.Application.Observability;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Represents a compute node for a time series.
    /// </summary>
    internal abstract class TimeSeriesComputeNode : IDisposable, IInputsTimeSeries
    {
        #region Fields
        private readonly IReadOnlyList<TimeSeriesComputeNode> previousNodes;
        private readonly IList<TimeSeriesComputeNode> followingNodes;
        private readonly ReadOnlyCollection<TimeSeriesDependency> inputDependencies;
        private readonly ReadOnlyCollection<IInputTimeSeries> inputs;
        private readonly ReadOnlyCollection<FiniteIntervalTime> intervalsTime;
        private readonly TimeSeriesBase timeSeries;
        private readonly object remainingFollowingNodesToComputeCountLock;
        private readonly ComputationGraphBuilderOptions options;
        private readonly ComputeManagerInstrumentation metrics;
        private readonly ActivitySource? activitySource;
        private readonly Activity? computeNodeActivity;

        private Task? task;
        private ComputeManagerContext? context;
        private Exception? exception;
        private TimeSeriesComputeNodeStatus status;
        private int remainingFollowingNodesToComputeCount;
        private CancellationTokenSource? cancellationTokenSource;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSeriesComputeNode"/> class.
        /// </summary>
        /// <param name="timeSeries">Time series.</param>
        /// <param name="previousNodes">Previous nodes whose time series s are required to compute time series.</param>
        /// <param name="inputDependencies">Time series objects dependencies.</param>
        /// <param name="intervalsTime">Computation intervals.</param>
        /// <param name="options">Compute manager execution options.</param>
        /// <param name="metrics">Compute Manager metrics instrumentation.</param>
        /// <param name="timeSeriesActivitySourcePublisher"> Used to retrieve the `ActivitySource` object.</param>
        /// <param name="parentActivity">Node parent activity.</param>
        protected TimeSeriesComputeNode(
            TimeSeriesBase timeSeries,
            IReadOnlyList<TimeSeriesComputeNode> previousNodes,
            IReadOnlyList<TimeSeriesDependency> inputDependencies,
            IReadOnlyList<FiniteIntervalTime> intervalsTime,
            ComputationGraphBuilderOptions options,
            ComputeManagerInstrumentation metrics,
            TimeSeriesActivitySourcePublisher timeSeriesActivitySourcePublisher,
            Activity? parentActivity = null)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            // At least one interval is required; the final compute time is the maximum interval
            // end, and Max throws on an empty list.
            ValidationHelper.IsGreaterThan(intervalsTime.Count, 0);
            ValidationHelper.IsNotNull(options, nameof(options));
            ValidationHelper.IsNotNull(metrics, nameof(metrics));

            activitySource = timeSeriesActivitySourcePublisher.TimeSeriesActivitySource;
            // When no listener samples the activity, it and every child activity are null, and all
            // uses go through null checks. Without a parent, StartActivity uses Activity.Current
            // as the parent.
            computeNodeActivity = parentActivity is null
                ? activitySource?.StartActivity($"[ComputationNode] {timeSeries.Name}", ActivityKind.Internal)
                : activitySource?.StartActivity($"[ComputationNode] {timeSeries.Name}", ActivityKind.Internal, parentActivity.Context);

            // Check nodes.
            CheckPreviousNodes(timeSeries, previousNodes, inputDependencies);

            // Initialize fields.
            this.timeSeries = timeSeries;
            // The list is stored as given; previousNodes is read later when the computation runs.
            this.previousNodes = previousNodes;
            this.inputDependencies = inputDependencies.ToReadOnlyCollection();
            this.intervalsTime = intervalsTime.ToReadOnlyCollection();
            this.options = options;
            this.metrics = metrics;
            // Samples are saved by default; derived classes may change this through the private
            // protected setter.
            SaveInitialDataSamples = true;
            followingNodes = new List<TimeSeriesComputeNode>();
            cancellationTokenSource = new CancellationTokenSource();
            remainingFollowingNodesToComputeCountLock = new object();

            // Inputs.
            var inputTimeSeries = inputDependencies
                .Select(inputDependency => new InputTimeSeries(this, inputDependency))
                .ToArray();
            // Each input keeps a reference to this node, so it reaches its sample cache through
            // this node's context once Compute has set it.
            inputs = inputTimeSeries.ToReadOnlyCollection<IInputTimeSeries>();

            // Create task.
            if (previousNodes.Count == 0)
            {
                // Root tasks are created unstarted. They are started by Compute, Cancel or
                // Dispose.
                task = new Task(ComputeTask);
            }
            else
            {
                // Non-root nodes run as a continuation of every predecessor task.
                // CancellationToken.None and TaskContinuationOptions.None make it run however the
                // predecessors ended, so ComputeInternal must read their status itself. Every
                // predecessor must still hold its task, meaning it is not disposed.
                task = Task.Factory.ContinueWhenAll(
                    [.. previousNodes.Select(previousNode => previousNode.task)],
                    ComputeTask,
                    CancellationToken.None,
                    TaskContinuationOptions.None,
                    options.TaskScheduler);
                foreach (TimeSeriesComputeNode previousNode in previousNodes)
                {
                    // Successors are registered by their own constructor, so a node must be
                    // constructed after all of its predecessors.
                    previousNode.followingNodes.Add(this);
                }
            }

            // Update nodes count.
            foreach (TimeSeriesComputeNode previousNode in previousNodes)
            {
                // Each predecessor counts its successors, so a node with three successors starts
                // at 3. Its input cache is freed when the last of them finishes.
                previousNode.remainingFollowingNodesToComputeCount++;
            }

            // Init activity
            PopulateActivityAttributes(computeNodeActivity);

            this.metrics.CreatingComputationNode();
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="TimeSeriesComputeNode"/> class.
        /// </summary>
        ~TimeSeriesComputeNode()
        {
            // Dispose(false) releases nothing in this class; only the disposing branch does any
            // work.
            Dispose(false);
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets compute status.
        /// </summary>
        public TimeSeriesComputeNodeStatus Status => status;

        /// <summary>
        /// Gets whether the node has no previous node, so that <see cref="Compute"/> starts it.
        /// </summary>
        public bool IsRoot => previousNodes.Count == 0;

        /// <summary>
        /// Gets computing exception.
        /// </summary>
        public Exception? Exception => exception;

        /// <summary>
        /// Gets time series.
        /// </summary>
        public TimeSeriesBase TimeSeries
        {
            get
            {
                CheckObjectState();

                return timeSeries;
            }
        }

        /// <summary>
        /// Gets computation intervals times.
        /// </summary>
        public ReadOnlyCollection<FiniteIntervalTime> IntervalsTime
        {
            get
            {
                CheckObjectState();

                return intervalsTime;
            }
        }

        /// <summary>
        /// Gets time series dependencies.
        /// </summary>
        public ReadOnlyCollection<TimeSeriesDependency> InputDependencies
        {
            get
            {
                CheckObjectState();

                return inputDependencies;
            }
        }

        #region IInputsTimeSeries properties

        ReadOnlyCollection<IInputTimeSeries> IInputsTimeSeries.Inputs
        {
            get
            {
                CheckObjectState();

                return inputs;
            }
        }

        #endregion IInputsTimeSeries properties

        /// <summary>
        /// Specifies if the timeseries data samples must be saved to the data base between the different workflow actions.
        /// <see langword="true"/> to save the data samples to the data base; <see langword="false"/> otherwise.
        /// </summary>
        internal bool SaveInitialDataSamples { get; private protected set; }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Starts the computation of the node in the specific compute context.
        /// </summary>                
        /// <param name="context">Compute context.</param>        
        public void Compute(ComputeManagerContext context)
        {
            CheckObjectState();

            // Each node can be computed only once, since the context is never reset.
            if (this.context is not null)
            {
                throw new InvalidOperationException(ComputeManagerResources.ComputationTimeSeriesAlreadyStarted.FormatCurrentCulture(timeSeries.Id, timeSeries.GetFullName(), timeSeries.Mnemonic));
            }

            this.context = context;

            // Only root nodes are started here; the others start from their predecessors'
            // continuation. Compute must therefore be called on every non-root node before its
            // predecessors finish, or context is still null when ComputeInternal runs.
            if (previousNodes.Count == 0)
            {
                using var enqueueNodeActivity = StartEnqueueNodeActivity();
                // This lock is shared with Cancel and Dispose, which may also start this same root
                // task. Task.Start throws if the task was already started.
                lock (task!)
                {
                    task!.Start(options.TaskScheduler);
                }
            }
        }

        /// <summary>
        /// Cancel the execution of the node.
        /// </summary>
        public void Cancel()
        {
            lock (task!)
            {
                // Finished or already-cancelled tasks are left alone. A root task that was never
                // started is started here so that ComputeInternal runs, sees the token, marks the
                // node Canceled and still updates counts and progress. A continuation task is not
                // in the Created state, so it only gets the token. This must not be called after
                // Dispose, because task is null then and lock throws.
                if (task.Status != TaskStatus.RanToCompletion && !cancellationTokenSource!.IsCancellationRequested)
                {
                    cancellationTokenSource!.Cancel();

                    if (task.Status == TaskStatus.Created)
                    {
                        // This start uses the current task scheduler, not options.TaskScheduler.
                        task.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Waits for node compute completion.
        /// </summary>
        public void Wait()
        {
            CheckObjectState();

            if (context is null)
            {
                throw new InvalidOperationException(ComputeManagerResources.ComputationTimeSeriesNotStarted.FormatCurrentCulture(timeSeries.Id, timeSeries.GetFullName(), timeSeries.Mnemonic));
            }

            using var waitTask = StartWaitForCompletionActivity();
            // Compute errors do not surface from this wait; read Status and Exception after it
            // returns.
            task!.Wait();
        }

        #region IDisposable implementation

        /// <summary>
        /// Disposes object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable implementation

        /// <summary>
        /// Compute node intern Compute method, it computes the time series associated to the node.
        /// </summary>
        /// <param name="interval">Current computation interval.</param>        
        /// <param name="context">Compounding of the caches, executions context definition and compute manager.</param>
        /// <returns>New sample associated to the time series of the node generated after the computing of the time series.
        /// The values of this new sample will be correct between the initial date of the node time interval.</returns>
        /// <exception cref="InvalidOperationException"> Exception when an input time series required to calculate the specific compute time series throw
        /// a exception whit no GDA back-end</exception>
        protected abstract IReadOnlyList<DataSample> OnCompute(FiniteIntervalTime interval, ComputeManagerContext context);

        /// <summary>
        /// Removes the DataSamples found that fulfil the criteria specified in the <paramref name="criteria"/> argument, for the time series associated.
        /// This method is called before the OnCompute method when the previous data of a time interval must be deleted. 
        /// </summary>
        /// <param name="criteria">
        /// A DataSamplesDeletionCriteria object that specifies the criteria to delete data samples.
        /// </param>
        /// <returns>A <see cref="DeletedTimeSeriesDataSamplesResult"/> object.</returns>
        /// <exception cref="InvalidOperationException">Exception when a concurrency error occur during deletion </exception>
        protected abstract DeletedTimeSeriesDataSamplesResult OnDelete(DataSamplesDeletionCriteria criteria);

        /// <summary>
        /// Releases the unmanaged resources used by the object and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing"><see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (task is not null)
                {
                    lock (task)
                    {
                        // An unstarted root task would never complete, so it is cancelled and
                        // started before the wait below. The task and the token source are
                        // disposed only after the wait, because ComputeInternal reads the token
                        // source until it returns.
                        if (task.Status == TaskStatus.Created)
                        {
                            cancellationTokenSource!.Cancel();
                            task.Start();
                        }
                    }

                    task.Wait();
                    task.Dispose();
                    // A null task marks the node as disposed; CheckObjectState depends on this.
                    task = null;
                }

                if (cancellationTokenSource is not null)
                {
                    cancellationTokenSource.Dispose();
                    cancellationTokenSource = null;
                }
                
                computeNodeActivity?.Dispose();
            }
        }

        private static void CheckPreviousNodes(
            TimeSeriesBase timeSeries,
            IReadOnlyList<TimeSeriesComputeNode> previousNodes,
            IReadOnlyList<TimeSeriesDependency> inputDependencies)
        {
            // Check input definition consistency.
            foreach (TimeSeriesComputeNode previousNode in previousNodes)
            {
                // Each predecessor must match some dependency by time series Id. A dependency with
                // no matching predecessor node is accepted.
                if (!inputDependencies.Any(
                    inputDependency => inputDependency.Predecessor.Id == previousNode.TimeSeries.Id))
                {
                    throw new InvalidOperationException(ComputeManagerResources.PreviousTimeSeriesNotFound.FormatCurrentCulture(timeSeries.Id, timeSeries.Name, timeSeries.Mnemonic, previousNode.TimeSeries.Id, previousNode.TimeSeries.Name, previousNode.TimeSeries.Mnemonic));
                }
            }

            // Duplicates are found by the nodes' equality, and by the dependencies' equality
            // below.
            if (previousNodes.GroupBy(node => node).Where(group => group.Count() > 1).Any())
            {
                throw new InvalidOperationException(ComputeManagerResources.DuplicatePreviousNodesFound.FormatCurrentCulture(timeSeries.Id, timeSeries.Name, timeSeries.Mnemonic));
            }

            if (inputDependencies.GroupBy(inputDependency => inputDependency).Where(group => group.Count() > 1).Any())
            {
                throw new InvalidOperationException(ComputeManagerResources.DuplicateInputDependencyFound.FormatCurrentCulture(timeSeries.Id, timeSeries.Name, timeSeries.Mnemonic));
            }
        }

        private static IEnumerable<string> FormatNodesForTagValues(IEnumerable<TimeSeriesComputeNode> nodes)
        {
            foreach (var node in nodes)
            {
                yield return $"`{node.timeSeries.Name}` ({node.timeSeries.Id}) - Status: {node.status}";
            }
        }

        private Activity? StartComputationActivity()
        {
            // Child activities are created only under an existing node activity.
            if (computeNodeActivity is null || activitySource is null)
            {
                return null;
            }

            return activitySource?.StartActivity($"[Compute] {timeSeries.Name}", ActivityKind.Internal, computeNodeActivity.Context, [.. computeNodeActivity.TagObjects]);
        }

        private Activity? StartEnqueueNodeActivity()
        {
            if (computeNodeActivity is null || activitySource is null)
            {
                return null;
            }

            return activitySource?.StartActivity($"[Enqueue] {timeSeries.Name}", ActivityKind.Internal, computeNodeActivity.Context, [.. computeNodeActivity.TagObjects]);
        }

        private Activity? StartWaitForCompletionActivity()
        {
            if (activitySource is null || computeNodeActivity is null)
            {
                return null;
            }

            return activitySource.StartActivity($"[Wait for completion] {timeSeries.Name}", ActivityKind.Internal, computeNodeActivity.Context, [.. computeNodeActivity.TagObjects]);
        }

        private void PopulateActivityAttributes(Activity? activity)
        {
            activity?.AddTag("node.timeSeries.name", timeSeries?.GetFullName());
            activity?.AddTag("node.timeSeries.id", timeSeries?.Id);
            activity?.AddTag("node.compute.type", timeSeries?.ComputeMethodInternal);
            activity?.AddTag("node.compute.kind", this.GetNodeComputeKind());
            activity?.AddTag("node.compute.intervals", string.Join(", ", intervalsTime.Select(i => i.ToString())));
            activity?.AddTag("node.compute.following", string.Join(", ", FormatNodesForTagValues(followingNodes)));
            activity?.AddTag("node.compute.previous", string.Join(", ", FormatNodesForTagValues(previousNodes)));
        }

        private void CheckObjectState()
        {
            if (task is null)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        /// <summary>
        /// Task method to compute node time series.
        /// </summary>
        private void ComputeTask()
        {
            ComputeTask(null);
        }

        /// <summary>
        /// Task method to compute node time series.
        /// </summary>
        /// <param name="previousTasks">Previous tasks.</param>
        private void ComputeTask(Task[]? previousTasks)
        {
            // The activity covers the whole inner computation, because the inner task is awaited
            // synchronously below.
            using var computeActivity = StartComputationActivity();
            // Avoid to block the caller if a compute manager node invokes  blocking methods whitout awaiting like the BussinessDBConection.Execute.
            // The simpules solution is embed the node work(including the compute control methods) inside a Task with  the LongRunning option, but this can lead to 
            // too many threads being created, which decreases performance. Using Task.Run the default thread pool is applied, that should improve performance
            // and has been introduced to avoid setting the Task option to LongRunning. 
            Task.Run(() => ComputeInternal(previousTasks, computeActivity)).GetAwaiter().GetResult();
            // This is recorded for every outcome that ComputeInternal returns from, including
            // early cancellation.
            metrics.CompletingNodeComputation();
        }

        private void ComputeInternal(Task[]? previousTasks, Activity? computeActivity)
        {
            metrics.StartingNodeComputation();

            try
            {
                // Check previous nodes.
                foreach (TimeSeriesComputeNode previousNode in previousNodes)
                {
                    // A faulted or cancelled predecessor makes this node Canceled, not Faulted,
                    // and its Exception stays null. The cancellation then spreads down the graph
                    // through the status checks of the successors.
                    if (previousNode.status == TimeSeriesComputeNodeStatus.Faulted)
                    {
                        status = TimeSeriesComputeNodeStatus.Canceled;
                        metrics.SetComputingStatus(status);

                        // Returning here still runs the outer finally, so counts, progress and
                        // successor cancellation are handled the same way as for a computed node.
                        return;
                    }

                    if (previousNode.status == TimeSeriesComputeNodeStatus.Canceled)
                    {
                        status = TimeSeriesComputeNodeStatus.Canceled;
                        metrics.SetComputingStatus(status);

                        return;
                    }
                }

                // Any compute, deletion, workflow or save error is caught and stored in status and
                // exception, not rethrown. The task therefore completes normally, and successors
                // learn of the failure only through status.
                try
                {
                    // Control cancellationTokenSource to avoid to compute the node.
                    if (cancellationTokenSource!.IsCancellationRequested)
                    {
                        // Cancel node.

                        status = TimeSeriesComputeNodeStatus.Canceled;
                        metrics.SetComputingStatus(status);

                        return;
                    }

                    // Two cancellation sources are checked: this node's own token, set by Cancel
                    // or Dispose, and the run-wide context token. Both are checked only once,
                    // before the interval loop, so a later cancellation does not stop intervals
                    // already under way.
                    if (context!.CancellationToken.IsCancellationRequested)
                    {
                        // Cancel node.

                        status = TimeSeriesComputeNodeStatus.Canceled;
                        metrics.SetComputingStatus(status);

                        return;
                    }

                    status = TimeSeriesComputeNodeStatus.Computing;

                    // Control the status node (not desired)
                    if (options.ComputeOptions.TimeSeriesToCompute.Count == 0 || options.ComputeOptions.TimeSeriesToCompute.Contains(timeSeries))
                    {
                        // One validation context is shared by all intervals of this node.
                        var validationWorkflowContext = new TimeSeriesDataSamplesValidationWorkflowContext(context.ExecutionContext);
                        // Intervals are processed in their given order, and each deletion happens
                        // before the computation of the same interval.
                        foreach (FiniteIntervalTime interval in IntervalsTime)
                        {
                            // Activity delete 
                            if (context.Options.DeletePreviousDataSamples)
                            {
                                // Try to clean data using events insted of child activities reduce overhead que to activities creations.
                                computeActivity?.AddEvent(new ActivityEvent(
                                    "node.compute.interval.samples.deletion",
                                    tags: new ActivityTagsCollection { { "node.compute.interval", interval.ToString() } }));

                                // Remove Previous data in the computInterval.
                                OnDelete(new DataSamplesDeletionCriteria(interval.Start, interval.End));
                            }

                            // Compute activity
                            computeActivity?.AddEvent(new ActivityEvent(
                                "node.compute.interval.computation",
                                tags: new ActivityTagsCollection { { "node.compute.interval", interval.ToString() } }));

                            IReadOnlyList<DataSample> dataSamples = OnCompute(interval, context!);

                            // Workflow and validation run only when samples were produced.
                            if (dataSamples.Any())
                            {
                                // Workflow activity.
                                computeActivity?.AddEvent(new ActivityEvent(
                                    "node.compute.interval.workflow.execution",
                                    tags: new ActivityTagsCollection { { "node.compute.interval", interval.ToString() } }));

                                timeSeries.ExecuteWorkflow(
                                    dataSamples,
                                    this,
                                    interval,
                                    context.TimeSeriesManager,
                                    validationWorkflowContext,
                                    SaveInitialDataSamples);
                            }

                            // The node's own sample cache is emptied after every interval, even
                            // when OnCompute returned no samples.
                            context.GetDataSamplesCache(timeSeries).Clear();
                        }

                        // This is the latest end across all intervals; for intervals ending at T1
                        // and T2 with T1 < T2 it is T2. It relies on at least one interval, which
                        // the constructor enforces.
                        DateTime lastComputeTime = IntervalsTime.Max(interval => interval.End);

                        // LastComputeTime only moves forward, and null counts as never computed.
                        if (timeSeries.LastComputeTime == null || timeSeries.LastComputeTime < lastComputeTime)
                        {
                            computeActivity?.AddEvent(new ActivityEvent(
                                "node.compute.time_series.update"));

                            timeSeries.Save(IntervalsTime.Max(interval => interval.End));
                        }

                        // Completed is set only after the save above, so a failure while saving
                        // leaves the node Faulted.
                        status = TimeSeriesComputeNodeStatus.Completed;
                        metrics.SetComputingStatus(status);
                    }
                    else
                    {
                        status = TimeSeriesComputeNodeStatus.Ignored;
                        metrics.SetComputingStatus(status);
                    }
                }
                catch (Exception exception)
                {
                    // Fault node.

                    status = TimeSeriesComputeNodeStatus.Faulted;
                    metrics.SetComputingStatus(status);
                    this.exception = exception;
                }
            }
            finally
            {
                // Update nodes count.
                foreach (TimeSeriesComputeNode previousComputeNode in previousNodes)
                {
                    // This runs in finally so that skipped, cancelled and faulted nodes also
                    // release their predecessors. Otherwise a predecessor's count never reaches
                    // zero and its sample cache is never freed.
                    previousComputeNode.DecrementRemainingFollowingNodesToCompute();
                }

                // Handle progress.
                if (context is not null && status != TimeSeriesComputeNodeStatus.Ignored)
                {
                    context.ReportProgress(this);
                }

                // When this node's own token was cancelled but it still completed or was ignored,
                // successors would not learn of the cancellation from its status, so they are
                // cancelled explicitly. Canceled or Faulted nodes need no such step, because
                // successors cancel themselves on seeing that status.
                if (cancellationTokenSource!.IsCancellationRequested)
                {
                    if (status == TimeSeriesComputeNodeStatus.Completed || status == TimeSeriesComputeNodeStatus.Ignored)
                    {
                        computeActivity?.AddEvent(new ActivityEvent("node.compute.cancel.following"));

                        foreach (TimeSeriesComputeNode followingNode in followingNodes)
                        {
                            followingNode.Cancel();
                        }
                    }
                }
            }
        }

        private void DecrementRemainingFollowingNodesToCompute()
        {
            // Several successors can finish at once on different threads. The decrement and the
            // zero test must be atomic so that the predecessor's cache is cleared exactly once, by
            // the last successor.
            lock (remainingFollowingNodesToComputeCountLock)
            {
                remainingFollowingNodesToComputeCount--;

                // Free the input data sample cache of its time series.
                if (remainingFollowingNodesToComputeCount == 0 && context is not null)
                {
                    context.GetDataSamplesCache(timeSeries).Clear();
                }
            }
        }
        #endregion Methods

        #region InputTimeServies class

        /// <summary>
        /// Reresent an input time series.
        /// </summary>
        private sealed class InputTimeSeries : IInputTimeSeries
        {
            #region Fields
            private readonly TimeSeriesBase timeSeries;
            private readonly TimeSeriesComputeNode node;
            /// <summary>
            /// This is null when the dependency names no object.
            /// </summary>
            private readonly ITimeSeriesObject? @object;
            #endregion Fields

            #region Constructors
            /// <summary>
            /// Initializes a new instance of the <see cref="InputTimeSeries"/> class.
            /// </summary>
            /// <param name="node">Node.</param>
            /// <param name="dependency">Depencency.</param>
            public InputTimeSeries(TimeSeriesComputeNode node, TimeSeriesDependency dependency)
            {
                ValidationHelper.IsNotNull(node, nameof(node));
                ValidationHelper.IsNotNull(dependency, nameof(dependency));

                this.node = node;
                timeSeries = dependency.Predecessor;
                @object = dependency.Object;
            }
            #endregion Constructors

            #region Properties

            #region IInputTimeSeries properties

            public IInputTimeSeriesRepository Repository
            {
                get
                {
                    // The repository is available only after Compute assigned the node's context.
                    // It is the context's cache for the input's time series, so it is shared with
                    // every node that reads that series.
                    if (node.context is null)
                    {
                        throw new InvalidOperationException(ComputeManagerResources.CacheNotAvailable.FormatCurrentCulture(this.node.TimeSeries.Id, this.node.TimeSeries.GetFullName(), this.node.TimeSeries.Mnemonic));
                    }

                    return node.context.GetDataSamplesCache(timeSeries);
                }
            }

            public TimeSeriesBase TimeSeries => timeSeries;

            public ITimeSeriesObject? Object => @object;

            #endregion IInputTimeSeries properties

            #endregion Properties
        }
        #endregion InputTimeServies class
    }
}
