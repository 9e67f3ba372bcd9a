using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.Collections
{
    /// <summary>
    /// A directed graph whose nodes and edges hold values. Several edges may link the same two nodes.
    /// </summary>
    /// <typeparam name="TValue">The type of the values held by the nodes.</typeparam>
    /// <typeparam name="TEdge">The type of the values held by the edges.</typeparam>
    public sealed class Graph<TValue, TEdge>
    {
        private readonly List<Node<TValue, TEdge>> nodes = new List<Node<TValue, TEdge>>();

        /// <summary>
        /// Creates an empty graph.
        /// </summary>
        public Graph()
        {
            this.Nodes = new ReadOnlyCollection<Node<TValue, TEdge>>(this.nodes);
        }

        /// <summary>
        /// Gets the nodes, in the order they were added.
        /// </summary>
        public ReadOnlyCollection<Node<TValue, TEdge>> Nodes { get; }

        /// <summary>
        /// Adds a node holding a value. Nodes holding equal values stay distinct nodes.
        /// </summary>
        /// <param name="value">The value held by the node.</param>
        /// <returns>The new node.</returns>
        public Node<TValue, TEdge> AddNode(TValue value)
        {
            var node = new Node<TValue, TEdge>(this, value);
            this.nodes.Add(node);
            return node;
        }

        /// <summary>
        /// Adds an edge from a node to another node, or to itself.
        /// </summary>
        /// <param name="predecessor">The node the edge leaves.</param>
        /// <param name="successor">The node the edge reaches.</param>
        /// <param name="value">The value held by the edge.</param>
        /// <returns>The new edge.</returns>
        /// <exception cref="ArgumentException">A node does not belong to this graph.</exception>
        public Edge<TValue, TEdge> AddEdge(Node<TValue, TEdge> predecessor, Node<TValue, TEdge> successor, TEdge value = default)
        {
            ValidationHelper.IsNotNull(predecessor, nameof(predecessor));
            ValidationHelper.IsNotNull(successor, nameof(successor));

            if (predecessor.Graph != this)
            {
                throw new ArgumentException("The node does not belong to this graph.", nameof(predecessor));
            }

            if (successor.Graph != this)
            {
                throw new ArgumentException("The node does not belong to this graph.", nameof(successor));
            }

            var edge = new Edge<TValue, TEdge>(predecessor, successor, value);
            predecessor.AddSuccessorEdge(edge);
            successor.AddPredecessorEdge(edge);
            return edge;
        }

        /// <summary>
        /// Gets the values of the nodes in edge order, as successive steps: the first step holds the nodes
        /// without predecessors, and each next step the nodes whose predecessors all belong to earlier
        /// steps. Within a step, nodes keep the order they were added in.
        /// </summary>
        /// <returns>The steps; an empty array for an empty graph.</returns>
        /// <exception cref="InvalidOperationException">The graph has a cycle, so some nodes can never be reached.</exception>
        public GraphExplorationStep<TValue>[] GetExplorationSteps()
        {
            var remainingPredecessors = new Dictionary<Node<TValue, TEdge>, int>(this.nodes.Count);
            var order = new Dictionary<Node<TValue, TEdge>, int>(this.nodes.Count);
            var current = new List<Node<TValue, TEdge>>();
            foreach (var node in this.nodes)
            {
                remainingPredecessors.Add(node, node.Predecessors.Count);
                order.Add(node, order.Count);
                if (node.Predecessors.Count == 0)
                {
                    current.Add(node);
                }
            }

            var steps = new List<GraphExplorationStep<TValue>>();
            var explored = 0;
            while (current.Count > 0)
            {
                var values = new TValue[current.Count];
                var next = new List<Node<TValue, TEdge>>();
                for (int i = 0; i < current.Count; i++)
                {
                    values[i] = current[i].Value;
                    foreach (var successor in current[i].Successors)
                    {
                        if (--remainingPredecessors[successor] == 0)
                        {
                            next.Add(successor);
                        }
                    }
                }

                explored += current.Count;
                steps.Add(new GraphExplorationStep<TValue>(values));

                // Nodes freed by the same step are listed in the order they were added to the graph.
                next.Sort((x, y) => order[x].CompareTo(order[y]));
                current = next;
            }

            if (explored != this.nodes.Count)
            {
                throw new InvalidOperationException("The graph has a cycle: " + (this.nodes.Count - explored) + " of its " + this.nodes.Count + " nodes cannot be ordered.");
            }

            return steps.ToArray();
        }
    }
}
