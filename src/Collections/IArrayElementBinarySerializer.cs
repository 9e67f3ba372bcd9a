using System.IO;

namespace FendaVia.Em2s.Collections
{
    /// <summary>
    /// Writes and reads the elements of an array in a binary form.
    /// </summary>
    /// <typeparam name="T">The element type.</typeparam>
    public interface IArrayElementBinarySerializer<T>
    {
        /// <summary>
        /// Gets the zero value of the element type, the value of elements not yet set.
        /// </summary>
        T Zero { get; }

        /// <summary>
        /// Writes an element.
        /// </summary>
        /// <param name="writer">The writer receiving the element.</param>
        /// <param name="element">The element.</param>
        void Serialize(BinaryWriter writer, T element);

        /// <summary>
        /// Reads an element written by <see cref="Serialize"/>.
        /// </summary>
        /// <param name="reader">The reader positioned on the element.</param>
        /// <returns>The element.</returns>
        T Deserialize(BinaryReader reader);
    }
}
