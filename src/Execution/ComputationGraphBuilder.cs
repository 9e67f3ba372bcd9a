/*
 * Collects the time series to compute, their requested intervals and the dependencies between
 * them, and turns them into a ComputationGraph of compute nodes. AddComputeInterval registers a
 * time series once and adds an interval to it, and AddComputeDependency links two series that are
 * already registered, so intervals must be added before dependencies. Build opens a metrics
 * session and a trace activity, then creates compute nodes recursively so each node's predecessors
 * exist before it. Along the way it clips intervals at the series' lock time, merges overlapping
 * ones and picks the node kind from the compute method. A series left without intervals produces
 * no node.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using FendaVia.Em2s.Collections;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.Traces;

using Microsoft.Extensions.Logging;

using Lordetro.Em2s.Application.Observability;

namespace FendaVia.Em2s.Execution
{
    internal sealed class ComputationGraphBuilder
    {
        private readonly ComputationGraphBuilderOptions options;
        private readonly ComputeManagerInstrumentation metrics;
        private readonly Graph<TimeSeriesComputeIntervals, object> graph;
        /// <summary>
        /// Maps each registered time series to its single graph node, so repeated intervals for a
        /// series go to the same node.
        /// </summary>
        private readonly IDictionary<TimeSeriesBase, Node<TimeSeriesComputeIntervals, object>> timeSeriesNodes;
        private readonly TimeSeriesActivitySourcePublisher? activitySourcePublisher;

        public ComputationGraphBuilder(ComputationGraphBuilderOptions options, ComputeManagerInstrumentation metrics, TimeSeriesActivitySourcePublisher? timeSeriesActivitySourcePublisher)
        {
            ValidationHelper.IsNotNull(options, nameof(options));

            this.options = options;
            this.metrics = metrics;
            graph = new Graph<TimeSeriesComputeIntervals, object>();
            timeSeriesNodes = new Dictionary<TimeSeriesBase, Node<TimeSeriesComputeIntervals, object>>();
            this.activitySourcePublisher = timeSeriesActivitySourcePublisher;
        }

        public void AddComputeInterval(TimeSeriesBase timeSeries, ComputeIntervalTime intervalTime)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.IsNotNull(intervalTime, nameof(intervalTime));

            // The check runs before anything is added, so an unsupported series never gets a node.
            CheckTimeSeriesConfiguration(timeSeries);

            if (!timeSeriesNodes.TryGetValue(timeSeries, out var node))
            {
                node = graph.AddNode(new TimeSeriesComputeIntervals(timeSeries));
                timeSeriesNodes.Add(timeSeries, node);
            }

            node.Value.Intervals.Add(intervalTime);
        }

        public void AddComputeDependency(TimeSeriesBase from, TimeSeriesBase to)
        {
            ValidationHelper.IsNotNull(from, nameof(from));
            ValidationHelper.IsNotNull(to, nameof(to));

            // Both ends must already be registered through AddComputeInterval; this method never
            // creates nodes.
            if (!timeSeriesNodes.TryGetValue(from, out var fromNode))
                throw new InvalidOperationException(ComputeManagerResources.TimeSeriesNotFoundInGraph.FormatCurrentCulture(from.Id, from.Name, from.Mnemonic));

            if (!timeSeriesNodes.TryGetValue(to, out var toNode))
                throw new InvalidOperationException(ComputeManagerResources.TimeSeriesNotFoundInGraph.FormatCurrentCulture(to.Id, to.Name, to.Mnemonic));

            graph.AddEdge(fromNode, toNode);
        }

        public ComputationGraph Build()
        {
            var nodes = new Dictionary<TimeSeriesComputeIntervals, TimeSeriesComputeNode>();
            metrics.StartComputationSession();
            // StartActivity returns null when no listener samples the source, so the session
            // activity can be null even when a publisher was given.
            var sessionActivity = activitySourcePublisher?.TimeSeriesActivitySource.StartActivity("Computation session", ActivityKind.Internal);
            var result = new List<TimeSeriesComputeNode>();
            // Each graph node is visited once here. CreateNode returns the cached compute node
            // when it was already built as another node's predecessor, so each node appears once
            // in the result, and nodes that drop out are left out.
            foreach (var node in graph.Nodes)
            {
                var newNode = CreateNode(node, nodes, sessionActivity);
                if (newNode != null) result.Add(newNode);
            }

            return new ComputationGraph(result, metrics, sessionActivity);
        }

        private static void CheckTimeSeriesConfiguration(TimeSeriesBase timeSeries)
        {
            if (timeSeries.Configuration.ComputeMethod is PeriodicComputeMethodConfiguration periodicComputeConfiguration &&
                periodicComputeConfiguration.ComputeMode == PeriodicTimeComputeMode.StartPeriod)
            {

                throw new NotSupportedException(ComputeManagerResources.ComputeModeStartNotSupported.FormatCurrentCulture(timeSeries.Name,timeSeries.Id, timeSeries.Mnemonic));
            }
        }

        /// <summary>
        /// Removes duplicate intervals and folds intersecting ones together. After a merge, the
        /// enlarged interval may now intersect ones already checked, so the search restarts on the
        /// shortened list and ends only when no two intervals intersect. For example, with [1,3],
        /// [1,3], [2,5] and [7,8], grouping keeps one [1,3]. [2,5] intersects it, so [2,5] is
        /// merged into it and removed, and the recursive call returns the two remaining intervals
        /// if [7,8] intersects neither.
        /// </summary>
        private static IReadOnlyList<ComputeIntervalTime> MergeIntervals(IReadOnlyList<ComputeIntervalTime> intervals)
        {
            if (intervals.Count == 1)
                return intervals;

            // Grouping on the (Start, End) pair keeps the first of each set of identical
            // intervals.
            var localIntervals = intervals
                .GroupBy(i => (i.Start, i.End))
                .Select(g => g.First()).ToList();

            for (var i = 0; i < localIntervals.Count; i++)
            {
                for (var j = localIntervals.Count - 1; j > i; j--)
                {
                    if (localIntervals[i].IntervalTime.IntersectsWith(localIntervals[j].IntervalTime))
                    {
                        localIntervals[i].Merge(localIntervals[j]);
                        localIntervals.RemoveAt(j);
                        return MergeIntervals(localIntervals);
                    }
                }
            }

            return localIntervals;
        }

        /// <summary>
        /// Builds the compute node for a graph node after building its predecessors, and memoizes
        /// results in existingNodes. That dictionary is keyed by the TimeSeriesComputeIntervals
        /// reference, since that class defines no equality of its own. A null result is not
        /// memoized, so a dropped node is evaluated again each time it is reached. The recursion
        /// relies on the edges forming no cycle.
        /// </summary>
        private TimeSeriesComputeNode? CreateNode(
            Node<TimeSeriesComputeIntervals, object> node,
            IDictionary<TimeSeriesComputeIntervals, TimeSeriesComputeNode> existingNodes,
            Activity? sessionActivity)
        {
            if (existingNodes.TryGetValue(node.Value, out var computedNode))
            {
                return computedNode;
            }

            var predecessors = new List<TimeSeriesComputeNode>();
            foreach (var predecessorNode in node.Predecessors)
            {
                var predecessorComputeNode = CreateNode(predecessorNode, existingNodes, sessionActivity);
                // Predecessors that produced no node are skipped, and a predecessor reached
                // through two edges is listed once.
                if (predecessorComputeNode != null && !predecessors.Contains(predecessorComputeNode))
                {
                    predecessors.Add(predecessorComputeNode);
                }
            }

            var predecessorsTimeSeriesDependencies = options.TimeSeriesDependencyGraph.GetPredecessors(node.Value.TimeSeries).ToArray();
            IList<ComputeIntervalTime> intervals = node.Value.Intervals;

            var lockTime = AsyncHelper.RunSynchronously(() => node.Value.TimeSeries.GetLockTimeAsync(options.ComputeOptions.TimeSeriesDataContainer));
            if (lockTime != null)
            {
                // Intervals ending at or before the lock time are dropped, and those starting
                // before it are clipped to start at it. For example, with a lock at 10:00,
                // [08:00,09:00] is dropped, [09:00,11:00] becomes [10:00,11:00] and [10:30,12:00]
                // stays.
                intervals = intervals.Where(i => i.End > lockTime).ToList();
                // Update changes the interval objects themselves, which are still the ones stored
                // in node.Value.Intervals.
                intervals.Where(i => i.Start < lockTime).ForEach(i => i.Update(new FiniteIntervalTime(lockTime.Value, i.End)));
            }

            // A series with nothing left to compute gets no node, and its successors do not list
            // it as a predecessor.
            if (intervals.Count == 0)
            {
                return null;
            }

            var mergedIntervals = MergeIntervals((IReadOnlyList<ComputeIntervalTime>)intervals).Select(interval => interval.IntervalTime).ToArray();

            TimeSeriesComputeNode result;
            // A series with no compute method yields a source node; a periodic method yields a
            // periodic node, and any other method an instant node.
            if (node.Value.TimeSeries.Configuration.ComputeMethod != null)
            {
                if (node.Value.TimeSeries.Configuration.ComputeMethod is PeriodicComputeMethodConfiguration)
                {
                    result = new PeriodicTimeSeriesComputeNode(node.Value.TimeSeries, predecessors,
                        predecessorsTimeSeriesDependencies, mergedIntervals, options, metrics, activitySourcePublisher, sessionActivity);
                } else
                {
                    result = new InstantTimeSeriesComputeNode(node.Value.TimeSeries, predecessors,
                        predecessorsTimeSeriesDependencies, mergedIntervals, options, metrics, activitySourcePublisher, sessionActivity);

                }
            }
            else
            {
                result = new SourceTimeSeriesComputeNode(node.Value.TimeSeries, predecessors,
                predecessorsTimeSeriesDependencies, mergedIntervals, options, metrics, activitySourcePublisher, sessionActivity);
            }

            existingNodes.Add(node.Value, result);
            return result;
        }

        /// <summary>
        /// Value carried by each graph node: one time series and every interval requested for it
        /// through AddComputeInterval.
        /// </summary>
        private sealed class TimeSeriesComputeIntervals
        {
            private readonly TimeSeriesBase timeSeries;
            private readonly NonNullItemCollection<ComputeIntervalTime> intervals;

            public TimeSeriesComputeIntervals(TimeSeriesBase timeSeries)
            {
                ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

                this.timeSeries = timeSeries;
                intervals = new NonNullItemCollection<ComputeIntervalTime>();
            }

            public TimeSeriesBase TimeSeries => timeSeries;

            public NonNullItemCollection<ComputeIntervalTime> Intervals => intervals;
        }
    }
}
