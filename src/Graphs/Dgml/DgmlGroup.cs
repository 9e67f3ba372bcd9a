namespace FendaVia.Em2s.Graphs.Dgml
{
    /// <summary>
    /// How a DGML group node is shown when the graph is opened: a group node contains the targets
    /// of its containment links.
    /// </summary>
    public enum DgmlGroup
    {
        /// <summary>
        /// The group shows its contained nodes.
        /// </summary>
        Expanded,

        /// <summary>
        /// The group hides its contained nodes until it is expanded.
        /// </summary>
        Collapsed,
    }
}
