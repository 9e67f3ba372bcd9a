using System;

namespace FendaVia.Em2s.Graphs.Dgml
{
    /// <summary>
    /// The declaration of a DGML property, written as a <c>Property</c> element; nodes and links carry
    /// values of it as attributes named after its identifier.
    /// </summary>
    public sealed class DgmlProperty
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DgmlProperty"/> class.
        /// </summary>
        /// <param name="id">The identifier, also the attribute name of the values.</param>
        /// <param name="dataType">The type of the values.</param>
        /// <param name="label">The text shown for the property.</param>
        public DgmlProperty(string id, Type dataType, string label)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(id, nameof(id));
            ValidationHelper.IsNotNull(dataType, nameof(dataType));

            Id = id;
            DataType = dataType;
            Label = label;
        }

        /// <summary>
        /// Gets the identifier, also the attribute name of the values.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets the type of the values.
        /// </summary>
        public Type DataType { get; }

        /// <summary>
        /// Gets the text shown for the property.
        /// </summary>
        public string Label { get; }
    }
}
