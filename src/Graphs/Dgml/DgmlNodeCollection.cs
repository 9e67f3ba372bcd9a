using FendaVia.Em2s.Collections;

namespace FendaVia.Em2s.Graphs.Dgml
{
    /// <summary>
    /// The nodes of a graph.
    /// </summary>
    public sealed class DgmlNodeCollection : NonNullItemCollection<DgmlNode>
    {
        /// <summary>
        /// Adds a node and returns it.
        /// </summary>
        /// <param name="id">The identifier, unique in the graph, that links use to refer to the node.</param>
        /// <param name="label">The text shown for the node.</param>
        /// <returns>The added node.</returns>
        public DgmlNode Add(string id, string label)
        {
            var node = new DgmlNode(id, label);
            Add(node);
            return node;
        }
    }
}
