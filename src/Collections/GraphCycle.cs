using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.Collections
{
    /// <summary>
    /// A cycle found in a graph by <see cref="GraphAlgorithms.FindCycles"/>.
    /// </summary>
    /// <typeparam name="TValue">The type of the values held by the nodes.</typeparam>
    /// <typeparam name="TEdge">The type of the values held by the edges.</typeparam>
    public sealed class GraphCycle<TValue, TEdge>
    {
        /// <summary>
        /// Creates a cycle.
        /// </summary>
        /// <param name="nodes">The nodes of the cycle, against the edge direction.</param>
        internal GraphCycle(IList<Node<TValue, TEdge>> nodes)
        {
            this.Nodes = new ReadOnlyCollection<Node<TValue, TEdge>>(nodes);
        }

        /// <summary>
        /// Gets the nodes of the cycle, each once, listed against the edge direction: an edge leads from
        /// each node to the node before it, and from the first node to the last. Reversed, the list follows
        /// the edges. A node with an edge to itself makes a cycle of one node.
        /// </summary>
        public ReadOnlyCollection<Node<TValue, TEdge>> Nodes { get; }
    }
}
