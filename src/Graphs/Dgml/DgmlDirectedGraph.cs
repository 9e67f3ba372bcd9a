namespace FendaVia.Em2s.Graphs.Dgml
{
    /// <summary>
    /// A directed graph in the DGML format (Directed Graph Markup Language): nodes, the links between
    /// them and the declared properties whose values the nodes and links carry. <see cref="DgmlWriter"/>
    /// writes it as XML.
    /// </summary>
    public sealed class DgmlDirectedGraph
    {
        /// <summary>
        /// Initializes a new, empty instance of the <see cref="DgmlDirectedGraph"/> class.
        /// </summary>
        public DgmlDirectedGraph()
        {
            Nodes = new DgmlNodeCollection();
            Links = new DgmlLinkCollection();
            Properties = new DgmlPropertyCollection();
            ContainsCategory = new DgmlCategory("Contains", "Contains", true);
        }

        /// <summary>
        /// Gets the nodes.
        /// </summary>
        public DgmlNodeCollection Nodes { get; }

        /// <summary>
        /// Gets the links.
        /// </summary>
        public DgmlLinkCollection Links { get; }

        /// <summary>
        /// Gets the declared properties.
        /// </summary>
        public DgmlPropertyCollection Properties { get; }

        /// <summary>
        /// Gets the DGML containment category: a link of this category puts its target inside its
        /// source, which is shown as a group.
        /// </summary>
        public DgmlCategory ContainsCategory { get; }
    }
}
