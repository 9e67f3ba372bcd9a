using System;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace FendaVia.Em2s.Graphs.Dgml
{
    /// <summary>
    /// Writes a <see cref="DgmlDirectedGraph"/> as a DGML document: a <c>DirectedGraph</c> root with
    /// <c>Nodes</c>, <c>Links</c>, <c>Categories</c> and <c>Properties</c> elements. Property values
    /// become attributes of their node or link, formatted with the invariant culture.
    /// </summary>
    public sealed class DgmlWriter
    {
        /// <summary>
        /// The XML namespace of DGML documents.
        /// </summary>
        public const string DgmlNamespace = "http://schemas.microsoft.com/vs/2009/dgml";

        private readonly XmlWriter writer;

        /// <summary>
        /// Initializes a new instance of the <see cref="DgmlWriter"/> class.
        /// </summary>
        /// <param name="writer">The XML writer to write to; it stays owned by the caller.</param>
        public DgmlWriter(XmlWriter writer)
        {
            ValidationHelper.IsNotNull(writer, nameof(writer));

            this.writer = writer;
        }

        /// <summary>
        /// Writes a graph as a whole document.
        /// </summary>
        /// <param name="graph">The graph.</param>
        public void Write(DgmlDirectedGraph graph)
        {
            ValidationHelper.IsNotNull(graph, nameof(graph));

            writer.WriteStartDocument();
            writer.WriteStartElement("DirectedGraph", DgmlNamespace);

            writer.WriteStartElement("Nodes", DgmlNamespace);
            foreach (var node in graph.Nodes)
            {
                writer.WriteStartElement("Node", DgmlNamespace);
                writer.WriteAttributeString("Id", node.Id);
                WriteOptionalAttribute("Label", node.Label);
                if (node.Group.HasValue)
                {
                    writer.WriteAttributeString("Group", node.Group.Value.ToString());
                }

                WriteProperties(node.Properties);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            writer.WriteStartElement("Links", DgmlNamespace);
            foreach (var link in graph.Links)
            {
                writer.WriteStartElement("Link", DgmlNamespace);
                writer.WriteAttributeString("Source", link.Source.Id);
                writer.WriteAttributeString("Target", link.Target.Id);
                WriteOptionalAttribute("Category", link.Category?.Id);
                WriteProperties(link.Properties);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            // Only the categories that links refer to are declared.
            writer.WriteStartElement("Categories", DgmlNamespace);
            foreach (var category in graph.Links.Select(link => link.Category).Where(category => category != null).Distinct())
            {
                writer.WriteStartElement("Category", DgmlNamespace);
                writer.WriteAttributeString("Id", category.Id);
                WriteOptionalAttribute("Label", category.Label);
                if (category.IsContainment)
                {
                    writer.WriteAttributeString("IsContainment", bool.TrueString);
                }

                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            writer.WriteStartElement("Properties", DgmlNamespace);
            foreach (var property in graph.Properties)
            {
                writer.WriteStartElement("Property", DgmlNamespace);
                writer.WriteAttributeString("Id", property.Id);
                WriteOptionalAttribute("Label", property.Label);
                writer.WriteAttributeString("DataType", property.DataType.FullName);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            writer.WriteEndElement();
            writer.WriteEndDocument();
        }

        private void WriteProperties(DgmlPropertyValueCollection properties)
        {
            foreach (var propertyValue in properties)
            {
                if (propertyValue.Value != null)
                {
                    writer.WriteAttributeString(propertyValue.Property.Id, Convert.ToString(propertyValue.Value, CultureInfo.InvariantCulture));
                }
            }
        }

        private void WriteOptionalAttribute(string name, string value)
        {
            if (value != null)
            {
                writer.WriteAttributeString(name, value);
            }
        }
    }
}
