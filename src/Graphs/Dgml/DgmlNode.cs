namespace FendaVia.Em2s.Graphs.Dgml
{
    /// <summary>
    /// A DGML node, written as a <c>Node</c> element.
    /// </summary>
    public sealed class DgmlNode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DgmlNode"/> class.
        /// </summary>
        /// <param name="id">The identifier, unique in the graph, that links use to refer to the node.</param>
        /// <param name="label">The text shown for the node.</param>
        public DgmlNode(string id, string label)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(id, nameof(id));

            Id = id;
            Label = label;
            Properties = new DgmlPropertyValueCollection();
        }

        /// <summary>
        /// Gets the identifier, unique in the graph, that links use to refer to the node.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets the text shown for the node.
        /// </summary>
        public string Label { get; }

        /// <summary>
        /// Gets or sets how the node is shown as a group of the nodes it contains; <c>null</c> when
        /// the node is not a group.
        /// </summary>
        public DgmlGroup? Group { get; set; }

        /// <summary>
        /// Gets the values of the graph's declared properties for this node.
        /// </summary>
        public DgmlPropertyValueCollection Properties { get; }
    }
}
