using System.IO;

namespace FendaVia.Em2s.Collections
{
    /// <summary>
    /// Writes a double as its 8 bytes; <see cref="NullableInstance"/> does the same for the
    /// elements of a nullable double array that have a value.
    /// </summary>
    internal sealed class DoubleArrayElementBinarySerializer : IArrayElementBinarySerializer<double>
    {
        private static readonly DoubleArrayElementBinarySerializer instance = new DoubleArrayElementBinarySerializer();

        private static readonly NullableDoubleArrayElementBinarySerializer nullableInstance = new NullableDoubleArrayElementBinarySerializer();

        private DoubleArrayElementBinarySerializer()
        {
        }

        /// <summary>
        /// Gets the serializer of <see cref="double"/> elements.
        /// </summary>
        public static DoubleArrayElementBinarySerializer Instance => instance;

        /// <summary>
        /// Gets the serializer of nullable <see cref="double"/> elements.
        /// </summary>
        public static IArrayElementBinarySerializer<double?> NullableInstance => nullableInstance;

        /// <summary>
        /// Gets the zero value for this element type, 0.
        /// </summary>
        public double Zero => 0d;

        /// <summary>
        /// Serializes a specified element into a <see cref="BinaryWriter"/>.
        /// </summary>
        /// <param name="writer">The <see cref="BinaryWriter"/> receiving serialized element.</param>
        /// <param name="element">The element.</param>
        public void Serialize(BinaryWriter writer, double element)
        {
            ValidationHelper.IsNotNull(writer, nameof(writer));

            writer.Write(element);
        }

        /// <summary>
        /// Reads an element written by <see cref="Serialize"/>.
        /// </summary>
        /// <param name="reader">The reader positioned on the element.</param>
        /// <returns>The element.</returns>
        public double Deserialize(BinaryReader reader)
        {
            ValidationHelper.IsNotNull(reader, nameof(reader));

            return reader.ReadDouble();
        }

        /// <summary>
        /// Writes the value of a nullable double; its zero, <see langword="null"/>, is the value
        /// of the elements not set, which the array serialization does not hand to it.
        /// </summary>
        private sealed class NullableDoubleArrayElementBinarySerializer : IArrayElementBinarySerializer<double?>
        {
            /// <summary>
            /// Gets the zero value for this element type, <see langword="null"/>.
            /// </summary>
            public double? Zero => null;

            /// <summary>
            /// Serializes the value of a specified element into a <see cref="BinaryWriter"/>.
            /// </summary>
            /// <param name="writer">The <see cref="BinaryWriter"/> receiving serialized element.</param>
            /// <param name="element">The element, which has a value.</param>
            public void Serialize(BinaryWriter writer, double? element)
            {
                ValidationHelper.IsNotNull(writer, nameof(writer));

                writer.Write(element.Value);
            }

            /// <summary>
            /// Reads an element written by <see cref="Serialize"/>.
            /// </summary>
            /// <param name="reader">The reader positioned on the element.</param>
            /// <returns>The element.</returns>
            public double? Deserialize(BinaryReader reader)
            {
                ValidationHelper.IsNotNull(reader, nameof(reader));

                return reader.ReadDouble();
            }
        }
    }
}
