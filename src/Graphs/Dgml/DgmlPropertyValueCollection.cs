using FendaVia.Em2s.Collections;

namespace FendaVia.Em2s.Graphs.Dgml
{
    /// <summary>
    /// The property values of a node or a link, written in the order they were added.
    /// </summary>
    public sealed class DgmlPropertyValueCollection : NonNullItemCollection<DgmlPropertyValue>
    {
        /// <summary>
        /// Adds a value of a declared property. Each property should be given at most one value per
        /// node or link, since each value becomes an attribute of the same element.
        /// </summary>
        /// <param name="property">The declared property.</param>
        /// <param name="value">The value; <c>null</c> writes no attribute.</param>
        public void Add(DgmlProperty property, object value)
        {
            Add(new DgmlPropertyValue(property, value));
        }
    }
}
