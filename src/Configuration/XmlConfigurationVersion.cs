/*
 * Defines the XML format used for configuration versions: the element and attribute names, the
 * schema loaded from an embedded resource, and the conversion of serialized text back into
 * primitive values. Element names are qualified with the schema's target namespace, while
 * attribute names carry no namespace. DeserializePrimitiveValue reads back the text forms the
 * exporter writes, such as base64 for byte arrays and text geometry for geometries.
 */
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using FendaVia.Em2s.Geography;

namespace FendaVia.Em2s.Configuration
{
    internal static class XmlConfigurationVersion
    {
        /// <summary>
        /// This field must stay declared before the XName fields. Static fields initialize in
        /// textual order, and each element name reads XmlNamespace, which dereferences this schema,
        /// so moving it later would leave it null during type initialization.
        /// </summary>
        private static readonly XmlSchema schema = XmlConfigurationVersion.GetSchema();
        private static readonly XName configurationVersionElement = XName.Get("ConfigurationVersion", XmlConfigurationVersion.XmlNamespace);
        private static readonly XName collectionElement = XName.Get("Collection", XmlConfigurationVersion.XmlNamespace);
        private static readonly XName objectElement = XName.Get("Object", XmlConfigurationVersion.XmlNamespace);
        private static readonly XName valueElement = XName.Get("Value", XmlConfigurationVersion.XmlNamespace);
        private static readonly XName entityElement = XName.Get("Entity", XmlConfigurationVersion.XmlNamespace);
        private static readonly XName entityReferenceElement = XName.Get("EntityReference", XmlConfigurationVersion.XmlNamespace);
        private static readonly XName propertyElement = XName.Get("Property", XmlConfigurationVersion.XmlNamespace);
        private static readonly XName typeAttribute = "type";
        private static readonly XName nameAttribute = "name";
        private static readonly XName idAttribute = "id";
        private static readonly XName applicationVersionAttribute = "applicationVersion";

        public static XName ConfigurationVersionElement
        {
            get { return XmlConfigurationVersion.configurationVersionElement; }
        }

        public static XName CollectionElement
        {
            get { return XmlConfigurationVersion.collectionElement; }
        }

        public static XName ObjectElement
        {
            get { return XmlConfigurationVersion.objectElement; }
        }

        public static XName ValueElement
        {
            get { return XmlConfigurationVersion.valueElement; }
        }

        public static XName EntityElement
        {
            get { return XmlConfigurationVersion.entityElement; }
        }

        public static XName EntityReferenceElement
        {
            get { return XmlConfigurationVersion.entityReferenceElement; }
        }

        public static XName PropertyElement
        {
            get { return XmlConfigurationVersion.propertyElement; }
        }

        public static XName TypeAttribute
        {
            get { return XmlConfigurationVersion.typeAttribute; }
        }

        public static XName NameAttribute
        {
            get { return XmlConfigurationVersion.nameAttribute; }
        }

        public static XName ApplicationVersionAttribute
        {
            get { return XmlConfigurationVersion.applicationVersionAttribute; }
        }

        public static XName IdAttribute
        {
            get { return XmlConfigurationVersion.idAttribute; }
        }

        public static XmlSchema Schema
        {
            get { return XmlConfigurationVersion.schema; }
        }

        public static string XmlNamespace
        {
            // Whatever target namespace the schema file declares becomes the namespace of every
            // element name above.
            get { return XmlConfigurationVersion.schema.TargetNamespace; }
        }

        public static object DeserializePrimitiveValue(Type valueType, string serializedValue, ITextGeometryReader textGeometryReader)
        {
            // The reader is required on every call, not only for geometry values.
            ValidationHelper.IsNotNull(textGeometryReader, nameof(textGeometryReader));

            if (valueType == typeof(DateTime))
            {
                // Utc mode converts the parsed value to UTC.
                return XmlConvert.ToDateTime(serializedValue, XmlDateTimeSerializationMode.Utc);
            }
            else if (valueType == typeof(TimeSpan))
            {
                return XmlConvert.ToTimeSpan(serializedValue);
            }
            else if (valueType == typeof(byte[]))
            {
                return Convert.FromBase64String(serializedValue);
            }
            else if (valueType.IsEnum)
            {
                // Enums are handled before the fallback because Convert.ChangeType cannot turn a
                // string into an enum. Enum.Parse accepts the member name the exporter writes as
                // well as a numeric string.
                return Enum.Parse(valueType, serializedValue);
            }
            else if (TypeHelper.IsGuid(valueType))
            {
                // Guid does not implement IConvertible, so it also needs its own branch ahead of
                // Convert.ChangeType.
                return Guid.Parse(serializedValue);
            }
            else if (TypeHelper.IsGeometry(valueType))
            {
                return textGeometryReader.Read(serializedValue);
            }
            else
            {
                // Remaining types are parsed with the invariant culture, so "1.5" becomes 1.5 for
                // a double whatever the current culture is.
                return Convert.ChangeType(
                    serializedValue,
                    valueType,
                    CultureInfo.InvariantCulture);
            }
        }

        private static XmlSchema GetSchema()
        {
            // For this class's namespace, the resource name is
            // FendaVia.Em2s.Configuration.ConfigurationVersion.Schema.xsd.
            string schemaResourceName = StringHelper.FormatCurrentCulture(
                "{0}.ConfigurationVersion.Schema.xsd",
                typeof(XmlConfigurationVersion).Namespace);

            var schema = XmlSchema.Read(
                typeof(XmlConfigurationVersion).Assembly.GetManifestResourceStream(schemaResourceName),
                null);

            var schemaSet = new XmlSchemaSet();
            schemaSet.Add(schema);
            // Compiling runs during type initialization, so a schema that fails to compile makes
            // the first use of this class fail.
            schemaSet.Compile();

            return schema;
        }
    }
}
