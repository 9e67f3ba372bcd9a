/*
 * Imports a configuration version from XML. The constructor wraps the text in a schema-validating
 * XmlReader. Import loads the whole document, optionally compares the exported application version
 * with the running one, then rebuilds each top-level entity element by reflection and adds it to
 * the importation context while reporting progress. Nested objects, collections and entity
 * references are read recursively, and current property values are reused so existing instances
 * are updated in place. When ids are not preserved, a map gives each exported id one fresh Guid,
 * keeping references consistent. Dispose releases the reader, after which Import fails its state
 * check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using FendaVia.Em2s.Geography;

namespace FendaVia.Em2s.Configuration
{
	/// <summary>
	/// Composant permettant l'importation d'une version de configuration au format XML.
	/// </summary>
	public class XmlConfigurationVersionImporter : IConfigurationVersionImporter, IDisposable
	{
		#region Fields

		private XmlReader? reader;
		/// <summary>
		/// Maps exported ids to generated ones. It is created in Import only when
		/// PreserveEntitiesId is false, and GetEntityId relies on it in that case.
		/// </summary>
		private IDictionary<Guid, Guid>? newEntitiesId;

        #endregion

        #region Constructors

        public XmlConfigurationVersionImporter(TextReader reader, XmlReaderSettings settings)
		{
			ValidationHelper.IsNotNull(reader, nameof(reader));
			ValidationHelper.IsNotNull(settings, nameof(settings));

			// The caller's settings are cloned, so adding the schema and turning on validation
			// leave their object untouched. Clearing XmlResolver stops external resources from
			// being resolved.
			var newSettings = settings.Clone();
			newSettings.Schemas.Add(XmlConfigurationVersion.Schema);
			newSettings.ValidationType = ValidationType.Schema;
			newSettings.XmlResolver = null;
			this.PreserveEntitiesId = true;
			this.reader = XmlReader.Create(reader, newSettings);
			CheckApplicationVersion = true;
		}

        #endregion

        #region Properties

        /// <summary>
        /// Obtient ou définit un booléan indiquant si les identifiants des entités contenues dans la version de configuration doivent être préservés. Par défaut : `<see langword="true"/>`.
        /// </summary>
        public bool PreserveEntitiesId
		{
			get;
			set;
		}

		/// <summary>
		/// Obtient ou définit un booléan indiquant si la version de l'application doit être vérifiée. Par défaut : `<see langword="true"/>`.
		/// </summary>
		public bool CheckApplicationVersion
		{
			get;
			set;
		}

		#endregion

		#region Methods

		public void Import(IConfigurationVersionImportationContext context)
		{
			ValidationHelper.IsNotNull(context, nameof(context));
			CheckObjectState();			
			var progress = context.Progress;
			progress.Report(0, ConfigurationUIResources.ImportingEntities);
			XDocument document;

			try
			{
				// Malformed XML is reported to the context with its line number, and the import
				// ends without adding any entity. Other exceptions propagate.
				document = XDocument.Load(reader!);
			}
			catch (XmlException ex)
			{
				context.AddError(new ConfigurationVersionImportationError(ex.Message, ex.LineNumber));
				return;
			}

			// Replaced on each such Import, so ids from an earlier import are not reused.
			if (!PreserveEntitiesId)
			{
				newEntitiesId = new Dictionary<Guid, Guid>();
			}

			var configurationVersionElement = document.Element(XmlConfigurationVersion.ConfigurationVersionElement);

			if (CheckApplicationVersion)
			{
				var application = context.GetService<IConfigurationApplication>();
				// The versions are compared as exact strings, so for example "2.1" and "2.1.0"
				// count as different.
				string exportedVersion = configurationVersionElement.Attribute(XmlConfigurationVersion.ApplicationVersionAttribute).Value;
				string currentVersion = application.Version.ToString();

				if (currentVersion != exportedVersion)
				{
					// The imported version is the first, the current version the second.
					string exportedName = (string)configurationVersionElement.Attribute(XmlConfigurationVersion.NameAttribute);
					string currentName = application.VersionManager.GetCurrent()?.Name;
					// The exported name is passed twice, bare and quoted, next to the quoted
					// current name. A null current name gives empty quotes.
					throw new InvalidOperationException(StringHelper.FormatCurrentUICulture(ConfigurationUIResources.ImportConfigurationVersionWithDifferentApplicationVersion, exportedName, $" \"{exportedName}\"", exportedVersion, $" \"{currentName}\"", currentVersion));
				}
			}

			var entityElements = configurationVersionElement.Elements(XmlConfigurationVersion.EntityElement);
			int step = 0;
			// Count enumerates the elements once before the loop enumerates them again. The total
			// sets the scale of the progress reports.
			var totalSteps = entityElements.Count();

			foreach (var entityElement in entityElements)
			{
				var entity = ReadEntity(context, entityElement);
				// Progress is reported with the index before the entity is added, so the last
				// in-loop report is totalSteps - 1 of totalSteps, and Report(1) closes it.
				progress.Report(step, totalSteps, entity.Name);
				context.AddEntity(entity);
				step++;
			}

			progress.Report(1);
		}

		public void Dispose()
		{
			// Dispose may be called repeatedly. Setting reader to null is what CheckObjectState
			// tests for.
			if (reader != null)
			{
				reader.Dispose();
				reader = null;
			}

			GC.SuppressFinalize(this);
		}

		private static Type GetType(string typeName)
		{
			// An unknown type name becomes an InvalidOperationException that names the type.
			var type = ReflectionHelper.GetType(typeName, false);

			if (type == null)
			{
				throw new InvalidOperationException(StringHelper.FormatCurrentCulture(ConfigurationResources.ObjectDoesNotExist, typeName));
			}

			return type;
		}

		private void CheckObjectState()
		{
			if (reader == null)
			{
				throw ExceptionHelper.CreateObjectDisposed(this);
			}
		}

		private void ReadProperties(IConfigurationVersionImportationContext context, EntityBase entity, XElement objectElement, Type type, object obj)
		{
			var properties = ReflectionHelper.GetProperties(type);

			foreach (var propertyElement in objectElement.Elements(XmlConfigurationVersion.PropertyElement))
			{
				// Single throws when the XML names a property the type lacks or one that matches
				// more than once, which stops the whole import.
				var property = properties.Single(x => x.Name == propertyElement.Attribute(XmlConfigurationVersion.NameAttribute).Value);
				ReadProperty(context, entity, propertyElement, property, obj);
			}
		}

		private void ReadProperty(IConfigurationVersionImportationContext context, EntityBase entity, XElement propertyElement, PropertyInfo property, object obj)
		{
			// SingleOrDefault allows at most one child. No child means the value is null or must
			// be cleared.
			var valueElement = propertyElement.Elements().SingleOrDefault();
			var currentValue = property.GetValue(obj);
			var value = ReadValue(context, entity, valueElement, currentValue);

			// Collections and references updated in place come back as the same instance, so no
			// setter is called for them.
			if (!(Equals(value, currentValue)))
			{
				property.SetValue(obj, value);
			}
		}

		private object? ReadValue(IConfigurationVersionImportationContext context, EntityBase entity, XElement? valueElement, object? currentValue)
		{
			// A geometry reader is created on every call, including recursive ones, although only
			// primitive values use it.
			var textGeometryReader = context.GetService<ITextGeometryServices>().CreateReader();

			if (valueElement == null)
			{
				if (currentValue == null)
					return null;

				// On met à jour l'instance de la valeur existante pour qu'elle soit nulle
				if (TypeHelper.IsCollection(currentValue.GetType())) // Collection : on vide
				{
					CollectionHelper.Clear((IEnumerable)currentValue);
					return currentValue;
				}
				else if (currentValue is IEntityReference currentReference) // Entity reference : on 'unload' la valeur existante
				{
					// Embedded references drop their instance and others drop their id, so the
					// reference object is kept but points to nothing.
					if (currentReference.IsEmbedded)
					{
						currentReference.Instance = null;
					}
					else
					{
						currentReference.Id = null;
					}

					return currentReference;
				}
				else // Primitive value ou objet : on retourne null et la modification se fera automatiquement
				{
					return null;
				}
			}

			if (valueElement.Name == XmlConfigurationVersion.ValueElement)
			{
				return ReadPrimitiveValue(valueElement, textGeometryReader);
			}
			else if (valueElement.Name == XmlConfigurationVersion.CollectionElement)
			{
				return ReadCollection(context, entity, valueElement, (IEnumerable?)currentValue);
			}
			else if (valueElement.Name == XmlConfigurationVersion.EntityReferenceElement)
			{
				return ReadEntityReference(context, entity, valueElement, (IEntityReference?)currentValue);
			}
			else if (valueElement.Name == XmlConfigurationVersion.EntityElement)
			{
				// An inline entity element requires the property to already hold a reference
				// object, whose Instance is replaced by the newly read entity.
				var reference = (IEntityReference)currentValue!;
				reference.Instance = ReadEntity(context, valueElement);
				return reference;
			}
			else // Objet
			{
				return ReadObject(context, entity, valueElement);
			}
		}

		private EntityBase ReadEntity(IConfigurationVersionImportationContext context, XElement entityElement)
		{
			var type = GetType(entityElement.Attribute(XmlConfigurationVersion.TypeAttribute).Value);
			var entity = (EntityBase)ReflectionHelper.Instantiate(type);
			// The id is set before the properties are read, and is remapped when ids are not
			// preserved.
			entity.Id = GetEntityId(entityElement);
			ReadProperties(context, entity, entityElement, type, entity);
			return entity;
		}

		private IEntityReference ReadEntityReference(IConfigurationVersionImportationContext context, EntityBase entity, XElement valueElement, IEntityReference? currentEntityReference)
		{
			if (currentEntityReference == null)
			{
				// A missing reference object is created from the element's type attribute. Its id
				// is then set, and the context is asked to resolve it for the owning entity.
				currentEntityReference = (IEntityReference)ReflectionHelper.Instantiate(ReflectionHelper.GetType(valueElement.Attribute(XmlConfigurationVersion.TypeAttribute).Value)!);
			}

			currentEntityReference.Id = GetEntityId(valueElement);
			context.ResolveEntityReferenceTo(entity, currentEntityReference, currentEntityReference.Id.Value);
			return currentEntityReference;
		}

		private object ReadPrimitiveValue(XElement valueElement, ITextGeometryReader textGeometryReader)
		{
			return XmlConfigurationVersion.DeserializePrimitiveValue(ReflectionHelper.GetType(valueElement.Attribute(XmlConfigurationVersion.TypeAttribute).Value)!, valueElement.Value, textGeometryReader);
		}

		private IEnumerable ReadCollection(IConfigurationVersionImportationContext context, EntityBase entity, XElement collectionElement, IEnumerable? existingCollection)
		{
			var type = ReflectionHelper.GetType(collectionElement.Attribute(XmlConfigurationVersion.TypeAttribute).Value)!;
			var values = new List<object?>();
			IEnumerator? existingValueEnumerator = existingCollection?.GetEnumerator();

			foreach (var valueElement in collectionElement.Elements())
			{
				object? existingValue;

				// Existing items are paired with elements by position. Once the old collection
				// runs out, the enumerator is dropped. With 2 existing items and 3 elements, the
				// pairs are (item0, e0), (item1, e1) and (null, e2).
				if (existingValueEnumerator is not null && existingValueEnumerator.MoveNext())
				{
					existingValue = existingValueEnumerator.Current;
				}
				else
				{
					existingValueEnumerator = null;
					existingValue = null;
				}

				values.Add(ReadValue(context, entity, valueElement, existingValue));
			}

			if (existingCollection == null)
			{
				existingCollection = CollectionHelper.Instantiate(type, values.Count);
			}

			// All values are read into a list before the clear, because they may be the very items
			// the collection held. The same collection instance is then refilled and returned.
			CollectionHelper.Clear(existingCollection);
			CollectionHelper.Fill(existingCollection, values);
			return existingCollection;
		}

		private object ReadObject(IConfigurationVersionImportationContext context, EntityBase entity, XElement objectElement)
		{
			var type = GetType(objectElement.Attribute(XmlConfigurationVersion.TypeAttribute).Value);
			var value = ReflectionHelper.InstantiateOrGetUninitialized(type);
			ReadProperties(context, entity, objectElement, type, value);
			return value;
		}

		private Guid GetEntityId(XElement element)
		{
			var id = Guid.Parse(element.Attribute(XmlConfigurationVersion.IdAttribute).Value);

			if (PreserveEntitiesId)
			{
				return id;
			}

			// Within one import, the same exported id always maps to the same new Guid. An entity
			// read first as A gets N, and later references to A also get N.
			if (!newEntitiesId!.TryGetValue(id, out var newId))
			{
				newId = Guid.NewGuid();
				newEntitiesId.Add(id, newId);
			}

			return newId;
		}

		#endregion
	}
}
