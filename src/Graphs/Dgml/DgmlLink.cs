namespace FendaVia.Em2s.Graphs.Dgml
{
    /// <summary>
    /// A DGML link from a source node to a target node, written as a <c>Link</c> element.
    /// </summary>
    public sealed class DgmlLink
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DgmlLink"/> class.
        /// </summary>
        /// <param name="source">The node the link starts from.</param>
        /// <param name="target">The node the link goes to.</param>
        public DgmlLink(DgmlNode source, DgmlNode target)
        {
            ValidationHelper.IsNotNull(source, nameof(source));
            ValidationHelper.IsNotNull(target, nameof(target));

            Source = source;
            Target = target;
            Properties = new DgmlPropertyValueCollection();
        }

        /// <summary>
        /// Gets the node the link starts from.
        /// </summary>
        public DgmlNode Source { get; }

        /// <summary>
        /// Gets the node the link goes to.
        /// </summary>
        public DgmlNode Target { get; }

        /// <summary>
        /// Gets or sets the category of the link, such as <see cref="DgmlDirectedGraph.ContainsCategory"/>
        /// for a link from a group to a node it contains; <c>null</c> for none.
        /// </summary>
        public DgmlCategory Category { get; set; }

        /// <summary>
        /// Gets the values of the graph's declared properties for this link.
        /// </summary>
        public DgmlPropertyValueCollection Properties { get; }
    }
}
