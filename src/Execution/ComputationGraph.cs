/*
 * Runs a prepared set of time-series compute nodes as one computation session and collects the
 * outcome. The constructor turns each node's input dependencies into a lookup from a predecessor's
 * Id to the dependencies that follow it, with each successor resolved to its compute node;
 * GetFollowingDependencies serves that lookup. Compute starts every node, waits on all of them,
 * then splits them into faulted and completed results and stops the session activity. Dispose
 * cancels the nodes and releases them and the activity; after that, Compute and
 * GetFollowingDependencies throw ObjectDisposedException.
 */
using Microsoft.Extensions.Logging;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.Traces;
using Lordetro.Em2s.Application.Observability;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

namespace FendaVia.Em2s.Execution
{
    internal sealed class ComputationGraph : IDisposable
    {
        /// <summary>
        /// Shared empty result for time series that no dependency follows, so a lookup without a
        /// match allocates nothing.
        /// </summary>
        private static readonly TimeSeriesComputeNodeDependency[] NoFollowingDependencies = new TimeSeriesComputeNodeDependency[0];

        private readonly ComputeManagerInstrumentation metrics;
        private readonly Activity? sessionActivity;
        private readonly IDictionary<Guid, List<TimeSeriesComputeNodeDependency>> followingDependencies;
        private ReadOnlyCollection<TimeSeriesComputeNode>? nodes;

        public ComputationGraph(IReadOnlyList<TimeSeriesComputeNode> nodes, ComputeManagerInstrumentation metrics, Activity? sessionActivity)
        {
            ValidationHelper.IsNotNull(nodes, nameof(nodes));
            ValidationHelper.IsNotNull(metrics, nameof(metrics));

            this.metrics = metrics;
            this.nodes = nodes.ToReadOnlyCollection();
            this.sessionActivity = sessionActivity;
            // Keyed by each node's time-series Id. ToDictionary throws ArgumentException if two
            // nodes share an Id, so the list must hold at most one node per time series.
            var nodesByTimeSeries = nodes.ToDictionary(node => node.TimeSeries.Id, node => node);

            followingDependencies = new Dictionary<Guid, List<TimeSeriesComputeNodeDependency>>();
            foreach (var node in this.nodes)
            {
                foreach (var inputDependency in node.InputDependencies)
                {
                    if (!followingDependencies.TryGetValue(inputDependency.Predecessor.Id, out var nodeDependecies))
                    {
                        nodeDependecies = new List<TimeSeriesComputeNodeDependency>();
                        followingDependencies.Add(inputDependency.Predecessor.Id, nodeDependecies);
                    }

                    // The stored dependency keeps the predecessor and object as given but swaps
                    // the successor for the compute node whose time-series Id matches it. If no
                    // node in the list has that Id, the indexer throws KeyNotFoundException.
                    nodeDependecies.Add(new TimeSeriesComputeNodeDependency(inputDependency.Predecessor, nodesByTimeSeries[inputDependency.Successor.Id], inputDependency.Object));
                }
            }
        }

        public ReadOnlyCollection<TimeSeriesComputeNode> Nodes => nodes!;

        public ComputeResults Compute(ComputeManagerContext context)
        {
            ValidationHelper.IsNotNull(context, nameof(context));
 
            CheckObjectState();

            // All nodes are started before any is awaited, so independent nodes can run
            // concurrently and each node orders itself on its predecessors. The nodes that follow
            // others get their context before any root starts, so no predecessor can finish first
            // and run a successor whose context is still unset.
            foreach (var node in nodes!.OrderBy(node => node.IsRoot))
            {
                node.Compute(context);
            }

            // Statuses are read only after Wait has returned for every node, faulted or not.
            foreach (var node in nodes!)
            {
                node.Wait();
            }

            // A node whose status is neither Faulted nor Completed after waiting appears in
            // neither list of the results.
            var faultedNodes = nodes.Where(node => node.Status == TimeSeriesComputeNodeStatus.Faulted).ToArray();
            var faulteds = new List<ComputeManagerFaultedTimeSeries>(faultedNodes.Length);
            foreach (var node in faultedNodes)
            {
                faulteds.Add(new ComputeManagerFaultedTimeSeries(node.TimeSeries, node.Exception!));
            }

            var completedNodes = nodes.Where(node => node.Status == TimeSeriesComputeNodeStatus.Completed).ToArray();
            var computeds = new List<ComputeManagerComputedTimeSeries>(completedNodes.Length);
            foreach (var node in completedNodes)
            {
                computeds.Add(new ComputeManagerComputedTimeSeries(node.TimeSeries, node.IntervalsTime!));
            }

            var result = new ComputeResults(faulteds, computeds);
            // The session activity is stopped after each Compute call, which ends the span Build
            // started for this graph.
            sessionActivity?.Stop();
            return result;
        }

        public IReadOnlyList<TimeSeriesComputeNodeDependency> GetFollowingDependencies(TimeSeriesBase timeSeries)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

            CheckObjectState();

            // When found, the stored list itself is returned, not a copy.
            if (!followingDependencies.TryGetValue(timeSeries.Id, out var dependencies))
                return NoFollowingDependencies;

            return dependencies;
        }

        public void Dispose()
        {
            if (nodes != null)
            {
                foreach (var node in nodes)
                {
                    node.Cancel();
                }

                // Setting the field to null marks the graph as disposed for CheckObjectState. It
                // also makes a second Dispose skip the node loop.
                nodes.Dispose();
                nodes = null;
            }

            sessionActivity?.Dispose();
        }

        private void CheckObjectState()
        {
            if (nodes == null)
                throw new ObjectDisposedException(GetType().FullName);
        }
    }
}
