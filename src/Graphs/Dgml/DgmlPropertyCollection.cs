using System;
using FendaVia.Em2s.Collections;

namespace FendaVia.Em2s.Graphs.Dgml
{
    /// <summary>
    /// The properties declared by a graph.
    /// </summary>
    public sealed class DgmlPropertyCollection : NonNullItemCollection<DgmlProperty>
    {
        /// <summary>
        /// Declares a property and returns it, so nodes and links can be given values of it.
        /// </summary>
        /// <param name="id">The identifier, also the attribute name of the values.</param>
        /// <param name="dataType">The type of the values.</param>
        /// <param name="label">The text shown for the property.</param>
        /// <returns>The declared property.</returns>
        public DgmlProperty Add(string id, Type dataType, string label)
        {
            var property = new DgmlProperty(id, dataType, label);
            Add(property);
            return property;
        }
    }
}
