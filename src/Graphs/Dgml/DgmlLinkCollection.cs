using FendaVia.Em2s.Collections;

namespace FendaVia.Em2s.Graphs.Dgml
{
    /// <summary>
    /// The links of a graph.
    /// </summary>
    public sealed class DgmlLinkCollection : NonNullItemCollection<DgmlLink>
    {
        /// <summary>
        /// Adds a link from a source node to a target node and returns it.
        /// </summary>
        /// <param name="source">The node the link starts from.</param>
        /// <param name="target">The node the link goes to.</param>
        /// <returns>The added link.</returns>
        public DgmlLink Add(DgmlNode source, DgmlNode target)
        {
            var link = new DgmlLink(source, target);
            Add(link);
            return link;
        }
    }
}
