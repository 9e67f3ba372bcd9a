namespace FendaVia.Em2s.Collections
{
    /// <summary>
    /// A directed edge of a <see cref="Graph{TValue, TEdge}"/>, from a predecessor node to a successor node.
    /// </summary>
    /// <typeparam name="TValue">The type of the value held by the nodes.</typeparam>
    /// <typeparam name="TEdge">The type of the value held by the edge.</typeparam>
    public sealed class Edge<TValue, TEdge>
    {
        /// <summary>
        /// Creates an edge.
        /// </summary>
        /// <param name="predecessor">The node the edge leaves.</param>
        /// <param name="successor">The node the edge reaches.</param>
        /// <param name="value">The value held by the edge.</param>
        internal Edge(Node<TValue, TEdge> predecessor, Node<TValue, TEdge> successor, TEdge value)
        {
            this.Predecessor = predecessor;
            this.Successor = successor;
            this.Value = value;
        }

        /// <summary>
        /// Gets the node the edge leaves.
        /// </summary>
        public Node<TValue, TEdge> Predecessor { get; }

        /// <summary>
        /// Gets the node the edge reaches.
        /// </summary>
        public Node<TValue, TEdge> Successor { get; }

        /// <summary>
        /// Gets the value held by the edge.
        /// </summary>
        public TEdge Value { get; }
    }
}
