using System.Xml;
using System.Xml.Linq;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Writes elements and attributes named by an <see cref="XName"/>.
    /// </summary>
    public static class XmlWriterExtensions
    {
        /// <summary>
        /// Writes the start of an element.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="name">The name of the element, with its namespace.</param>
        public static void WriteStartElement(this XmlWriter writer, XName name)
        {
            writer.WriteStartElement(name.LocalName, name.NamespaceName);
        }

        /// <summary>
        /// Writes an attribute.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="name">The name of the attribute, with its namespace.</param>
        /// <param name="value">The value.</param>
        public static void WriteAttributeString(this XmlWriter writer, XName name, string value)
        {
            writer.WriteAttributeString(name.LocalName, name.NamespaceName, value);
        }
    }
}
