namespace FendaVia.Em2s.Graphs.Dgml
{
    /// <summary>
    /// The value of a declared property on a node or a link.
    /// </summary>
    public sealed class DgmlPropertyValue
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DgmlPropertyValue"/> class.
        /// </summary>
        /// <param name="property">The declared property.</param>
        /// <param name="value">The value; <c>null</c> writes no attribute.</param>
        public DgmlPropertyValue(DgmlProperty property, object value)
        {
            ValidationHelper.IsNotNull(property, nameof(property));

            Property = property;
            Value = value;
        }

        /// <summary>
        /// Gets the declared property.
        /// </summary>
        public DgmlProperty Property { get; }

        /// <summary>
        /// Gets the value; <c>null</c> writes no attribute.
        /// </summary>
        public object Value { get; }
    }
}
