using System.Collections.Generic;
using System.Diagnostics.Metrics;
using FendaVia.Em2s.Execution;

namespace Lordetro.Em2s.Application.Observability
{
    /// <summary>
    /// Records the metrics of the compute manager: computation sessions started, compute nodes
    /// created, nodes computing at the moment, and the statuses the nodes end with.
    /// </summary>
    internal sealed class ComputeManagerInstrumentation
    {
        /// <summary>
        /// The name of the meter the instruments belong to.
        /// </summary>
        public const string MeterName = "Em2s.ComputeManager";

        /// <summary>
        /// The name of the counter of computation sessions started.
        /// </summary>
        public const string ComputationSessionsCounterName = "em2s_compute_manager_sessions";

        /// <summary>
        /// The name of the counter of computation nodes created.
        /// </summary>
        public const string ComputationNodesCounterName = "em2s_compute_manager_nodes";

        /// <summary>
        /// The name of the up-down counter of nodes being computed.
        /// </summary>
        public const string ComputingNodesCounterName = "em2s_compute_manager_computing_nodes";

        /// <summary>
        /// The name of the counter of node statuses, tagged with the status.
        /// </summary>
        public const string NodeStatusCounterName = "em2s_compute_manager_node_status";

        private const string StatusTag = "Status";

        private readonly Counter<long> computationSessions;

        private readonly Counter<long> computationNodes;

        private readonly UpDownCounter<long> computingNodes;

        private readonly Counter<long> nodeStatus;

        /// <summary>
        /// Creates the instruments on a meter made by the given factory.
        /// </summary>
        /// <param name="meterFactory">The factory of the meter.</param>
        public ComputeManagerInstrumentation(IMeterFactory meterFactory)
        {
            var meter = meterFactory.Create(MeterName);

            this.computationSessions = meter.CreateCounter<long>(ComputationSessionsCounterName, unit: "{session}", description: "Number of computation sessions started.");
            this.computationNodes = meter.CreateCounter<long>(ComputationNodesCounterName, unit: "{node}", description: "Number of computation nodes created.");
            this.computingNodes = meter.CreateUpDownCounter<long>(ComputingNodesCounterName, unit: "{node}", description: "Number of computation nodes being computed.");
            this.nodeStatus = meter.CreateCounter<long>(NodeStatusCounterName, unit: "{node}", description: "Number of computation nodes by the status they were given.");
        }

        /// <summary>
        /// Counts one more computation session, started each time a computation graph is built.
        /// </summary>
        public void StartComputationSession()
        {
            this.computationSessions.Add(1);
        }

        /// <summary>
        /// Counts one more computation node.
        /// </summary>
        public void CreatingComputationNode()
        {
            this.computationNodes.Add(1);
        }

        /// <summary>
        /// Counts one more node being computed, until <see cref="CompletingNodeComputation"/>.
        /// </summary>
        public void StartingNodeComputation()
        {
            this.computingNodes.Add(1);
        }

        /// <summary>
        /// Counts one node fewer being computed.
        /// </summary>
        public void CompletingNodeComputation()
        {
            this.computingNodes.Add(-1);
        }

        /// <summary>
        /// Counts one more node given this status, the status being the measurement's Status tag.
        /// </summary>
        public void SetComputingStatus(TimeSeriesComputeNodeStatus status)
        {
            this.nodeStatus.Add(1, new KeyValuePair<string, object?>(StatusTag, status.ToString()));
        }
    }
}
