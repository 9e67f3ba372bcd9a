/*
 * Writes a set of configuration entities as one XML document: a root ConfigurationVersion element
 * carrying the version name and application version, then one Entity element per entity with type
 * and id attributes. A nested ObjectVisitor subclass writes each entity's content, turning the
 * visit callbacks into Property, Value, Collection, Object, EntityReference and embedded Entity
 * elements on the same XmlWriter. The exporter owns that writer; once Dispose releases it, Export
 * throws an object-disposed exception.
 */
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Xml;
using FendaVia.Em2s.Geography;

namespace FendaVia.Em2s.Configuration
{
    public sealed class XmlConfigurationVersionExporter : IConfigurationVersionExporter, IDisposable
    {
        /// <summary>
        /// Dispose sets this to null, which is how CheckObjectState detects a disposed exporter.
        /// </summary>
        private XmlWriter writer;

        public XmlConfigurationVersionExporter(TextWriter writer, XmlWriterSettings settings)
        {
            ValidationHelper.IsNotNull(writer, nameof(writer));
            ValidationHelper.IsNotNull(settings, nameof(settings));

            // The XmlWriter wraps the caller's TextWriter with the given settings; whether
            // disposing it also closes the TextWriter depends on those settings.
            this.writer = XmlWriter.Create(writer, settings);
        }

        public void Export(IConfigurationVersionExportationContext context)
        {
            ValidationHelper.IsNotNull(context, nameof(context));

            // Checked before any progress is reported or anything is written, so a disposed
            // exporter fails without emitting partial output.
            this.CheckObjectState();

            var progress = context.Progress;

            progress.Report(0, ConfigurationUIResources.ExportingEntities);

            var progressAggregator = new ProgressAggregator(context.Progress);

            // The application supplies the applicationVersion attribute, and the geometry service
            // supplies the writer that turns geometries into text.
            var coreApplication = context.GetService<IConfigurationApplication>();

            var textGeometryWriter = context.GetService<ITextGeometryServices>().CreateWriter();

            var configurationExporterObjectVisitor = new ConfigurationExporterObjectVisitor(this.writer, textGeometryWriter);

            this.writer.WriteStartDocument();
            this.writer.WriteStartElement(XmlConfigurationVersion.ConfigurationVersionElement);
            this.writer.WriteAttributeString(XmlConfigurationVersion.NameAttribute, context.Version.Name);
            this.writer.WriteAttributeString(XmlConfigurationVersion.ApplicationVersionAttribute, coreApplication.Version.ToString());

            for (int i = 0; i < context.Entities.Count; i++)
            {
                // Progress is reported with the entity's index before that entity is written, so
                // three entities give calls with i = 0, 1 and 2 and a count of 3, followed by the
                // final report after the loop.
                context.Progress.Report(i, context.Entities.Count, context.Entities[i].Name);

                this.writer.WriteStartElement(XmlConfigurationVersion.EntityElement);

                this.writer.WriteAttributeString(
                    XmlConfigurationVersion.TypeAttribute,
                    ReflectionHelper.GetShortTypeName(context.Entities[i].GetType()));

                this.writer.WriteAttributeString(
                    XmlConfigurationVersion.IdAttribute,
                    context.Entities[i].Id.ToString());

                // The visitor writes the entity's members as children of this Entity element, so
                // the WriteEndElement below must come after the visit.
                configurationExporterObjectVisitor.Visit(context.Entities[i], ConfigurationPersistableObjectVisitorContext.Instance);

                this.writer.WriteEndElement();
            }

            context.Progress.Report(1);

            // Closes the root element; buffered output is pushed to the TextWriter when Dispose
            // disposes the XmlWriter.
            this.writer.WriteEndElement();
        }

        public void Dispose()
        {
            // A second call finds the writer null and does nothing.
            if (this.writer != null)
            {
                this.writer.Dispose();
                this.writer = null;
            }
        }

        private void CheckObjectState()
        {
            if (this.writer == null)
            {
                throw ExceptionHelper.CreateObjectDisposed(this);
            }
        }

        /// <summary>
        /// Each Start callback opens an element that its matching End callback closes, so starts
        /// and ends must arrive in nested pairs for the XML to stay well formed.
        /// </summary>
        private sealed class ConfigurationExporterObjectVisitor : ObjectVisitor
        {
            private readonly XmlWriter writer;
            private readonly ITextGeometryWriter textGeometryWriter;

            public ConfigurationExporterObjectVisitor(XmlWriter writer, ITextGeometryWriter textGeometryWriter)
            {
                ValidationHelper.IsNotNull(writer, nameof(writer));
                ValidationHelper.IsNotNull(textGeometryWriter, nameof(textGeometryWriter));

                this.writer = writer;
                this.textGeometryWriter = textGeometryWriter;
            }

            protected override void OnVisitMemberStart(MemberInfo member)
            {
                this.writer.WriteStartElement(XmlConfigurationVersion.PropertyElement);
                this.writer.WriteAttributeString(XmlConfigurationVersion.NameAttribute, member.Name);
            }

            protected override void OnVisitMemberEnd(MemberInfo member)
            {
                this.writer.WriteEndElement();
            }

            /// <summary>
            /// A reference is written as an empty element holding only the type and id, not the
            /// referenced entity's content.
            /// </summary>
            protected override void OnVisitEntityReference(MemberInfo member, IEntityReference reference)
            {
                this.writer.WriteStartElement(XmlConfigurationVersion.EntityReferenceElement);
                this.writer.WriteAttributeString(
                    XmlConfigurationVersion.TypeAttribute,
                    ReflectionHelper.GetShortTypeName(reference.GetType()));

                this.writer.WriteAttributeString(
                    XmlConfigurationVersion.IdAttribute,
                    reference.Id.ToString());

                this.writer.WriteEndElement();
            }

            protected override void OnVisitCollectionStart(MemberInfo member, IEnumerable collection)
            {
                // Records the collection's own runtime type; its items appear as child elements
                // between this start and OnVisitCollectionEnd.
                this.writer.WriteStartElement(XmlConfigurationVersion.CollectionElement);
                this.writer.WriteAttributeString(
                    XmlConfigurationVersion.TypeAttribute,
                    ReflectionHelper.GetShortTypeName(collection.GetType()));
            }

            protected override void OnVisitCollectionEnd(MemberInfo member, IEnumerable collection)
            {
                this.writer.WriteEndElement();
            }

            protected override void OnVisitValue(MemberInfo member, object value)
            {
                this.writer.WriteStartElement(XmlConfigurationVersion.ValueElement);
                this.writer.WriteAttributeString(
                    XmlConfigurationVersion.TypeAttribute,
                    ReflectionHelper.GetShortTypeName(value.GetType()));

                // The Guid check uses the member's declared type, then unboxes the value as a
                // Guid; the text is the standard hyphenated form that Guid.Parse reads back.
                if (TypeHelper.IsGuid(member.GetMemberType()))
                {
                    this.writer.WriteValue(Convert.ToString((Guid)value, CultureInfo.InvariantCulture));
                }
                else if (value is NetTopologySuite.Geometries.Geometry geometryValue)
                {
                    // Geometries go through the text geometry writer, the counterpart of the
                    // reader that DeserializePrimitiveValue uses.
                    this.writer.WriteValue(this.textGeometryWriter.Write(geometryValue));
                }
                else
                {
                    // Other values use XmlWriter's typed formatting, which for DateTime matches
                    // the XmlConvert parsing on the read side.
                    this.writer.WriteValue(value);
                }

                this.writer.WriteEndElement();
            }

            protected override void OnVisitEnumValue(MemberInfo member, Enum value)
            {
                this.writer.WriteStartElement(XmlConfigurationVersion.ValueElement);
                this.writer.WriteAttributeString(
                    XmlConfigurationVersion.TypeAttribute,
                    ReflectionHelper.GetShortTypeName(value.GetType()));
                // IConvertible.ToString on an enum gives its member name, or a number when no
                // member matches, and Enum.Parse on the read side accepts either.
                this.writer.WriteValue(((IConvertible)value).ToString(CultureInfo.InvariantCulture));
                this.writer.WriteEndElement();
            }

            protected override void OnVisitBinaryValue(MemberInfo member, byte[] value)
            {
                this.writer.WriteStartElement(XmlConfigurationVersion.ValueElement);
                this.writer.WriteAttributeString(
                    XmlConfigurationVersion.TypeAttribute,
                    ReflectionHelper.GetShortTypeName(value.GetType()));
                // The whole array is written as base64, which Convert.FromBase64String decodes on
                // import.
                this.writer.WriteBase64(value, 0, value.Length);
                this.writer.WriteEndElement();
            }

            protected override void OnVisitInnerObjectStart(MemberInfo member, object obj)
            {
                // Inner objects carry only their runtime type; unlike entities, they get no id
                // attribute.
                this.writer.WriteStartElement(XmlConfigurationVersion.ObjectElement);
                this.writer.WriteAttributeString(
                    XmlConfigurationVersion.TypeAttribute,
                    ReflectionHelper.GetShortTypeName(obj.GetType()));
            }

            protected override void OnVisitInnerObjectEnd(MemberInfo member, object obj)
            {
                this.writer.WriteEndElement();
            }

            protected override void OnVisitEmbeddedEntityStart(MemberInfo member, EntityBase entity)
            {
                // Embedded entities use the same Entity element with type and id attributes as the
                // top-level ones written in Export, and their members are nested inside it.
                this.writer.WriteStartElement(XmlConfigurationVersion.EntityElement);
                this.writer.WriteAttributeString(
                    XmlConfigurationVersion.TypeAttribute,
                    ReflectionHelper.GetShortTypeName(entity.GetType()));

                this.writer.WriteAttributeString(
                    XmlConfigurationVersion.IdAttribute,
                    entity.Id.ToString());
            }

            protected override void OnVisitEmbeddedEntityEnd(MemberInfo member, EntityBase entity)
            {
                this.writer.WriteEndElement();
            }
        }
    }
}
