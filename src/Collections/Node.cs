using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.Collections
{
    /// <summary>
    /// A node of a <see cref="Graph{TValue, TEdge}"/>, with the edges that reach it and leave it.
    /// </summary>
    /// <typeparam name="TValue">The type of the value held by the node.</typeparam>
    /// <typeparam name="TEdge">The type of the value held by the edges.</typeparam>
    public sealed class Node<TValue, TEdge>
    {
        private readonly List<Edge<TValue, TEdge>> predecessorEdges = new List<Edge<TValue, TEdge>>();
        private readonly List<Edge<TValue, TEdge>> successorEdges = new List<Edge<TValue, TEdge>>();
        private readonly List<Node<TValue, TEdge>> predecessors = new List<Node<TValue, TEdge>>();
        private readonly List<Node<TValue, TEdge>> successors = new List<Node<TValue, TEdge>>();
        private readonly HashSet<Node<TValue, TEdge>> predecessorSet = new HashSet<Node<TValue, TEdge>>();
        private readonly HashSet<Node<TValue, TEdge>> successorSet = new HashSet<Node<TValue, TEdge>>();

        /// <summary>
        /// Creates a node of a graph.
        /// </summary>
        /// <param name="graph">The graph owning the node.</param>
        /// <param name="value">The value held by the node.</param>
        internal Node(Graph<TValue, TEdge> graph, TValue value)
        {
            this.Graph = graph;
            this.Value = value;
            this.PredecessorEdges = new ReadOnlyCollection<Edge<TValue, TEdge>>(this.predecessorEdges);
            this.SuccessorEdges = new ReadOnlyCollection<Edge<TValue, TEdge>>(this.successorEdges);
            this.Predecessors = new ReadOnlyCollection<Node<TValue, TEdge>>(this.predecessors);
            this.Successors = new ReadOnlyCollection<Node<TValue, TEdge>>(this.successors);
        }

        /// <summary>
        /// Gets the value held by the node.
        /// </summary>
        public TValue Value { get; }

        /// <summary>
        /// Gets the edges reaching this node, in the order they were added.
        /// </summary>
        public ReadOnlyCollection<Edge<TValue, TEdge>> PredecessorEdges { get; }

        /// <summary>
        /// Gets the edges leaving this node, in the order they were added.
        /// </summary>
        public ReadOnlyCollection<Edge<TValue, TEdge>> SuccessorEdges { get; }

        /// <summary>
        /// Gets the nodes from which an edge reaches this node, each once, in the order of their first edge.
        /// </summary>
        public ReadOnlyCollection<Node<TValue, TEdge>> Predecessors { get; }

        /// <summary>
        /// Gets the nodes that an edge from this node reaches, each once, in the order of their first edge.
        /// </summary>
        public ReadOnlyCollection<Node<TValue, TEdge>> Successors { get; }

        /// <summary>
        /// Gets the graph owning the node.
        /// </summary>
        internal Graph<TValue, TEdge> Graph { get; }

        /// <summary>
        /// Records an edge leaving this node.
        /// </summary>
        internal void AddSuccessorEdge(Edge<TValue, TEdge> edge)
        {
            this.successorEdges.Add(edge);
            if (this.successorSet.Add(edge.Successor))
            {
                this.successors.Add(edge.Successor);
            }
        }

        /// <summary>
        /// Records an edge reaching this node.
        /// </summary>
        internal void AddPredecessorEdge(Edge<TValue, TEdge> edge)
        {
            this.predecessorEdges.Add(edge);
            if (this.predecessorSet.Add(edge.Predecessor))
            {
                this.predecessors.Add(edge.Predecessor);
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return this.Value?.ToString() ?? string.Empty;
        }
    }
}
