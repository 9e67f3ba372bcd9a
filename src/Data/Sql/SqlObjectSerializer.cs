/*
 * Converts domain objects to and from trees of SqlObjectRow. Serialization walks the object with a
 * nested visitor that keeps two stacks, one of rows and one of setter strategies: each member adds
 * a property row, collections fill one slot per element, and inner objects become child rows
 * registered flat on the root row. Deserialization starts from a root row, creates or reuses
 * objects, and for each property listed by the context either converts the stored value or resets
 * the property when the row has none. Objects, collections and entity references passed in are
 * refreshed in place where their types match. A versionable property must carry a version and a
 * non-versionable one must not.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FendaVia.Em2s.Configuration;
using NetTopologySuite.Geometries;

namespace FendaVia.Em2s.Data.Sql;

/// <summary>
///     Serializer of objects in <see cref="SqlObjectRow" />.
/// </summary>
internal sealed class SqlObjectSerializer
{
    /// <summary>
    /// Supplies the property list, versionable flags, configuration version and visitor context
    /// used in both directions.
    /// </summary>
    private readonly ObjectRepositoryContext context;

    public SqlObjectSerializer(ObjectRepositoryContext context)
    {
        ValidationHelper.IsNotNull(context, nameof(context));
        this.context = context;
    }

    /// <summary>
    ///     Serialize an object As a <see cref="SqlObjectRow" />.
    /// </summary>
    /// <param name="object">The object to be serialized.</param>
    /// <returns>A <see cref="SqlObjectRow" /> representing the object.</returns>
    public SqlObjectRow Serialize(IObjectBase @object)
    {
        ValidationHelper.IsNotNull(@object, nameof(@object));

        // The visitor holds all per-call state, so this serializer keeps only the context between
        // calls.
        return SqlObjectSerializerVisitor.Serialize(@object, context);
    }

    /// <summary>
    ///     Deserialize a <see cref="SqlObjectRow" /> and construct the original object.
    /// </summary>
    /// <param name="objectRow">The result returned from a database.</param>
    /// <param name="criteria">Filter's criteria that is sent to the the service, to decrease the query times to the Database.</param>
    /// <returns>An object representing the original object stored in a Sql server.</returns>
    public IObjectBase Deserialize(SqlObjectRow objectRow, ObjectCriteria criteria)
    {
        ValidationHelper.IsNotNull(objectRow, nameof(objectRow));
        // Only root rows may be deserialized directly; inner rows are reached through their
        // parent's property values. Passing null for the current object and root makes
        // DeserializeObject create the object and treat it as the root.
        ValidationHelper.IsTrue<ArgumentException>(objectRow.IsRoot, nameof(objectRow.IsRoot));

        return (IObjectBase)DeserializeObject(objectRow, null, null, criteria);
    }

    /// <summary>
    /// Fills an entity reference from its stored value, reusing the current reference when one
    /// exists so references held elsewhere are updated. Id and owner id are always written; the
    /// descriptive fields are copied only when the criteria ask for them, so a reused reference
    /// keeps its old values for any field that is skipped.
    /// </summary>
    private static EntityReference DeserializeEntityReferenceValue(
        SqlPropertyEntityReferenceValue value,
        Type entityReferenceType,
        EntityReference currentEntityReference,
        ObjectCriteria criteria)
    {
        // Creates an entity reference based on it's type if it does not exists yet.
        if (currentEntityReference is null)
        {
            currentEntityReference = (EntityReference)Activator.CreateInstance(entityReferenceType);
        }

        currentEntityReference.Id = value.Id;

        // We should not restore the owner ID for non-embedded entity references. 
        if (value.Id != value.OwnerId)
        {
            // A differing owner, for example Id A with OwnerId B, is kept as B; when the two ids
            // are equal the else branch clears the owner to null.
            currentEntityReference.OwnerId = value.OwnerId;
        }
        else
        {
            currentEntityReference.OwnerId = null;
        }

        // The criteria flags let a query leave out fields it does not need.
        if (criteria.IncludeEntityReferencesOwnerPath)
        {
            currentEntityReference.OwnerPath = new EntityReferenceOwnerPath(value.OwnerPath);
        }

        if (criteria.IncludeEntityReferencesParentName)
        {
            currentEntityReference.ParentName = value.ParentName;
        }

        if (criteria.IncludeEntityReferencesName)
        {
            currentEntityReference.Name = value.Name;
        }

        if (criteria.IncludeEntityReferencesMnemonic)
        {
            currentEntityReference.Mnemonic = value.Mnemonic;
        }

        if (criteria.IncludeEntityReferencesDescription)
        {
            currentEntityReference.Description = value.Description;
        }

        return currentEntityReference;
    }

    /// <summary>
    /// Builds or refreshes one object from a row. The current object is reused only when its
    /// runtime type equals the row type; otherwise a new instance is made. The first object reached
    /// with a null root becomes the root, and if it is an inner object its Root points at itself.
    /// Every property listed by the context is then either deserialized from the matching property
    /// row or reset, and it is written only when the value changed.
    /// </summary>
    private object DeserializeObject(SqlObjectRow objectRow, object currentObject, object root,
        ObjectCriteria criteria)
    {
        if (currentObject is null)
        {
            currentObject = ReflectionHelper.InstantiateOrGetUninitialized(objectRow.Type);
        }
        else if (currentObject.GetType() != objectRow.Type)
        {
            currentObject = ReflectionHelper.InstantiateOrGetUninitialized(objectRow.Type);
        }

        if (root is null)
        {
            root = currentObject;
            if (root is IInnerObject innerObject)
            {
                innerObject.Root = innerObject;
            }
        }

        if (currentObject is IObjectBase objectBase)
        {
            objectBase.Id = objectRow.Id;
        }

        // Version and first version date are applied only when the row has a version and the
        // object supports versioning; otherwise a reused object keeps its previous values.
        if (objectRow.Version.HasValue && currentObject is IVersionableObject versionableObject)
        {
            versionableObject.VersionId = objectRow.Version.Value;
            versionableObject.FirstVersionDate = objectRow.FirstVersionDate;
        }

        foreach (var property in context.GetProperties(currentObject.GetType()))
        {
            var currentValue = property.GetValue(currentObject, null);
            // SingleOrDefault throws if the row holds two properties with the same name, so
            // property names must be unique within a row.
            var propertyRow = objectRow.Properties.SingleOrDefault(p => p.Name == property.Name);
            object value;
            if (propertyRow != null)
            {
                value = DeserializeValue(property, propertyRow.Value, property.PropertyType, currentValue, root,
                    criteria);
            }
            else
            {
                // With no property row, entity references are reset without the setter below: a
                // non-embedded reference loses its id but keeps its object, an embedded one loses
                // its instance, and a null reference is left alone.
                if (TypeHelper.IsEntityReference(property.PropertyType))
                {
                    var entityReference = (IEntityReference)currentValue;
                    if (entityReference is not null)
                    {
                        if (!entityReference.IsEmbedded)
                        {
                            entityReference.Id = null;
                            continue;
                        }

                        entityReference.Instance = null;
                    }

                    continue;
                }

                // An existing collection is emptied and kept rather than replaced, so other
                // holders of it see the change. Date-time properties get the helper's UTC minimum
                // instead of null.
                if (currentValue is not null && TypeHelper.IsCollection(property.PropertyType))
                {
                    CollectionHelper.Clear((IEnumerable)currentValue);
                    value = currentValue;
                }
                else if (TypeHelper.IsDateTime(property.PropertyType))
                {
                    value = DateTimeHelper.UtcMinValue;
                }
                else
                {
                    value = null;
                }
            }

            // The setter is called only when the value differs. DateTime equality ignores Kind, so
            // a date that is equal but has a different Kind is still written, letting the stored
            // Kind win.
            if (!Equals(value, currentValue))
            {
                property.SetValue(currentObject, value, null);
            }
            else if (TypeHelper.IsDateTime(property.PropertyType))
            {
                var currentDateTime = (DateTime)currentValue;
                var valueDateTime = (DateTime)value;
                if (currentDateTime.Kind != valueDateTime.Kind)
                {
                    property.SetValue(currentObject, value, null);
                }
            }
        }

        return currentObject;
    }

    /// <summary>
    /// Converts one stored property value to the CLR value for valueType by dispatching on the
    /// concrete value class; a null value stays null. The version check runs first, so an
    /// inconsistent stored version fails before any conversion. Any value class not matched below
    /// is treated as a decimal value and then converted according to the target type.
    /// </summary>
    private object DeserializeValue(PropertyInfo property, ISqlPropertyValue value, Type valueType,
        object currentValue, object root, ObjectCriteria criteria)
    {
        if (value is null)
        {
            return null;
        }

        CheckVersionableProperty(property, value);

        if (value is SqlPropertyEntityReferenceValue entityReferenceValue)
        {
            return DeserializeEntityReferenceValue(entityReferenceValue, valueType, (EntityReference)currentValue,
                criteria);
        }

        // An inner value carries a whole child row. Entity-reference properties go through the
        // embedded path, so the child becomes the reference's instance; other types are
        // deserialized directly. Either way, the resulting inner object is pointed at the root
        // passed down and not at its immediate parent.
        if (value is SqlPropertyInnerObjectValue innerObjectValue)
        {
            object innerObject;
            IInnerObject innerInnerObject;
            if (TypeHelper.IsEntityReference(valueType))
            {
                var entityReference = DeserializeEmbeddedEntity(innerObjectValue.Object, valueType,
                    (EntityReference)currentValue, root, criteria);
                innerObject = entityReference;
                innerInnerObject = entityReference.Instance as IInnerObject;
            }
            else
            {
                innerObject = DeserializeObject(innerObjectValue.Object, currentValue, root, criteria);
                innerInnerObject = innerObject as IInnerObject;
            }

            if (innerInnerObject is not null)
            {
                innerInnerObject.Root = root;
            }

            return innerObject;
        }

        if (value is SqlPropertyCollectionValue collectionValue)
        {
            return DeserializeCollectionValue(property, collectionValue, valueType, (IEnumerable)currentValue, root,
                criteria);
        }

        if (value is SqlPropertyStringValue stringValue)
        {
            return stringValue.Value;
        }

        if (value is SqlPropertyBinaryValue binaryValue)
        {
            return binaryValue.Value;
        }

        if (value is SqlPropertyGuidValue guidValue)
        {
            return guidValue.Value;
        }

        if (value is SqlPropertyDateTimeValue dateTimeValue)
        {
            // Taking UtcDateTime drops the offset and always yields a UTC Kind, matching the
            // serializer's rule that dates must be UTC.
            return dateTimeValue.Value.UtcDateTime;
        }

        if (value is SqlPropertyGeometryValue geometryValue)
        {
            return geometryValue.Value;
        }

        // Numbers, enums and time spans are all stored as decimals. Nullable targets are unwrapped
        // first, for example int? becomes int, so ChangeType gets the underlying type. An int
        // stored as 5 comes back as int 5, an enum stored as 2 becomes the member with value 2,
        // and 90 for a TimeSpan becomes TimeSpan.FromSeconds(90). Any other target type gets the
        // decimal unchanged.
        object decimalValue = ((SqlPropertyDecimalValue)value).Value;
        valueType = ReflectionHelper.GetNonNullableType(valueType);
        if (TypeHelper.IsNumeric(valueType))
        {
            decimalValue = Convert.ChangeType(decimalValue, valueType, System.Globalization.CultureInfo.InvariantCulture);
        }
        else if (valueType.IsEnum)
        {
            decimalValue = Enum.ToObject(valueType,
                Convert.ToInt32(decimalValue, System.Globalization.CultureInfo.InvariantCulture));
        }
        else if (valueType == typeof(TimeSpan))
        {
            decimalValue = TimeSpan.FromSeconds(Convert.ToDouble(decimalValue, System.Globalization.CultureInfo.InvariantCulture));
        }

        return decimalValue;
    }

    /// <summary>
    /// Rebuilds the entity inside an embedded reference, reusing the current reference's instance
    /// when one is present; DeserializeObject still replaces that instance if its type differs. A
    /// new reference is created and marked embedded only when none exists, and its owner id is set
    /// to the row's root id.
    /// </summary>
    private EntityReference DeserializeEmbeddedEntity(SqlObjectRow embeddedEntity, Type valueType,
        EntityReference currentValue, object root, ObjectCriteria criteria)
    {
        IEntityBase instance;

        if (currentValue is not null)
        {
            instance = currentValue.Instance;
        }
        else
        {
            instance = null;
        }

        instance = (IEntityBase)DeserializeObject(embeddedEntity, instance, root, criteria);

        if (currentValue is null)
        {
            currentValue = (EntityReference)ReflectionHelper.Instantiate(valueType);
            currentValue.IsEmbedded = true;
        }

        currentValue.Instance = instance;
        currentValue.OwnerId = embeddedEntity.RootId;

        return currentValue;
    }

    private IEnumerable DeserializeCollectionValue(PropertyInfo property, SqlPropertyCollectionValue collection,
        Type collectionType, IEnumerable currentCollection, object root, ObjectCriteria criteria)
    {
        // valuesToAdd has one slot per stored element, and index equals that count once both loops
        // finish.
        var valuesToAdd = new object[collection.Values.Count];
        var elementType = CollectionHelper.GetElementType(collectionType);
        var numberOfReusedElements = 0;
        var index = 0;
        // The first loop pairs stored elements with existing ones by position, so nested objects
        // are refreshed in place. It stops when the existing collection runs out, and the second
        // loop deserializes the rest with no current value. For example, 3 stored values over a
        // 2-element list reuse 2 elements and create 1.
        if (currentCollection is not null)
        {
            var enumerator = currentCollection.GetEnumerator();

            for (; index < collection.Values.Count; index++)
            {
                if (enumerator.MoveNext())
                {
                    valuesToAdd[index] = DeserializeValue(property, collection.Values[index], elementType,
                        enumerator.Current, root, criteria);
                    numberOfReusedElements++;
                }
                else
                {
                    break;
                }
            }
        }

        for (; index < collection.Values.Count; index++)
        {
            valuesToAdd[index] = DeserializeValue(property, collection.Values[index], elementType, null, root,
                criteria);
        }

        // If it is an array and the number of new values to be added differ from the 
        // number of previously existing values, we must instance a new collection.
        if (collectionType.IsArray && (numberOfReusedElements != index ||
            (currentCollection is Array existingArray && existingArray.Length != index)))
        {
            // Arrays cannot change size, so a new array sized to the stored count is made when the
            // counts differ. With an existing length of 2 and 3 stored values, reused is 2 and
            // index is 3; with a length of 4 and 3 stored values, the length check triggers. In
            // both cases the reused elements are already in valuesToAdd.
            currentCollection = CollectionHelper.Instantiate(collectionType, index);
        }

        // If there is no instance of a collection, we must create it.
        if (currentCollection is null)
        {
            // There is no way to instantiate an instance of an interface, so when we get an interface, 
            // we change to the class that it is more probable the interface is implemented with: 
            // the one from .Net Framework.
            if (collectionType.IsInterface)
            {
                // Collection<T> stands in for interface-typed properties, since an interface
                // cannot be instantiated.
                collectionType = typeof(System.Collections.ObjectModel.Collection<>).MakeGenericType(elementType);
            }

            currentCollection = CollectionHelper.Instantiate(collectionType, index);
        }

        // Clear runs before Fill, so a reused collection starts empty and receives only the values
        // built above.
        CollectionHelper.Clear(currentCollection);
        CollectionHelper.Fill(currentCollection, valuesToAdd);

        return currentCollection;
    }

    /// <summary>
    /// The stored value's version must agree with the context's versionable flag for the property.
    /// A versionable property without a version, or a non-versionable property with one, throws an
    /// InconsistentObjectRepositoryException naming the property and the type it was reflected
    /// from.
    /// </summary>
    private void CheckVersionableProperty(PropertyInfo property, ISqlPropertyValue value)
    {
        if (context.IsVersionable(property))
        {
            if (!value.Version.HasValue)
            {
                throw new InconsistentObjectRepositoryException(StringHelper.FormatCurrentCulture(
                    SqlResources.InconsistentPropertyMarkedVersionable, property.Name,
                    property.ReflectedType.FullName));
            }
        }
        else
        {
            if (value.Version.HasValue)
            {
                throw new InconsistentObjectRepositoryException(StringHelper.FormatCurrentCulture(
                    SqlResources.InconsistentPropertyMarkedNotVersionable, property.Name,
                    property.ReflectedType.FullName));
            }
        }
    }

    /// <summary>
    /// Builds the row tree during one Serialize call, while the base visitor drives the walk and
    /// calls the hooks below. One stack tracks the row receiving properties and the other tracks
    /// where the next value goes. innerObjects records where each inner object first appeared, so a
    /// second occurrence can be rejected.
    /// </summary>
    private sealed class SqlObjectSerializerVisitor : ObjectVisitor
    {
        private readonly ObjectRepositoryContext context;
        private readonly Stack<SqlObjectRow> currentObjects;
        private readonly Stack<IPropertySetterValueStrategy> currentSetterValueStrategies;
        /// <summary>
        /// Maps each inner object already visited to the path of its first occurrence, for the
        /// error raised on a repeat.
        /// </summary>
        private readonly IDictionary<object, string> innerObjects;
        private readonly SqlObjectRow rootObject;

        private SqlObjectSerializerVisitor(ObjectRepositoryContext context, SqlObjectRow rootObject)
        {
            ValidationHelper.IsNotNull(context, nameof(context));
            ValidationHelper.IsNotNull(rootObject, nameof(rootObject));

            this.context = context;

            this.rootObject = rootObject;
            currentObjects = new Stack<SqlObjectRow>();
            currentSetterValueStrategies = new Stack<IPropertySetterValueStrategy>();
            innerObjects = new Dictionary<object, string>();
        }

        private SqlObjectRow CurrentObject => currentObjects.Peek();

        private IPropertySetterValueStrategy CurrentSetterValueStrategy => currentSetterValueStrategies.Peek();

        public static SqlObjectRow Serialize(IObjectBase @object, ObjectRepositoryContext context)
        {
            ValidationHelper.IsNotNull(@object, nameof(@object));
            ValidationHelper.IsNotNull(context, nameof(context));

            // The root row uses the object's id as both id and root id and gets the current
            // configuration version. It is pushed before visiting so CurrentObject is valid for
            // the first member.
            var rootObject = new SqlObjectRow(@object.GetType(), @object.Id, @object.Id);
            rootObject.Version = context.ConfigurationVersionId;
            var serializerVisitor = new SqlObjectSerializerVisitor(context, rootObject);
            serializerVisitor.currentObjects.Push(rootObject);
            serializerVisitor.Visit(@object, context.ObjectVisitorContext);

            return rootObject;
        }

        /// <summary>
        /// Each member gets a property row on the current object plus a strategy that writes into
        /// it. OnVisitMemberEnd pops the strategy, so the value hooks called in between target this
        /// member.
        /// </summary>
        protected override void OnVisitMemberStart(MemberInfo member)
        {
            var property = new SqlPropertyRow(member.Name);
            CurrentObject.Properties.Add(property);
            currentSetterValueStrategies.Push(new PropertySetterValueStrategy(property));
        }

        protected override void OnVisitMemberEnd(MemberInfo member)
        {
            currentSetterValueStrategies.Pop();
        }

        protected override void OnVisitBinaryValue(MemberInfo member, byte[] value)
        {
            SetValue(member, new SqlPropertyBinaryValue(value));
        }

        protected override void OnVisitEnumValue(MemberInfo member, Enum value)
        {
            // Enums are stored by numeric value as decimals, matching the Enum.ToObject path in
            // DeserializeValue.
            SetValue(member, new SqlPropertyDecimalValue(
                Convert.ToDecimal(value, System.Globalization.CultureInfo.InvariantCulture)));
        }

        protected override void OnVisitEntityReference(MemberInfo member, IEntityReference reference)
        {
            // A reference without an id sets nothing, leaving the member's property row without a
            // value, which deserializes as null.
            if (reference.Id.HasValue)
            {
                SetValue(member, new SqlPropertyEntityReferenceValue(reference.Id.Value, reference.OwnerId));
            }
        }

        /// <summary>
        /// Strings, numbers, dates, time spans, guids and geometries each map to their own value
        /// class, and a value of any other type sets nothing. Dates must be UTC with no
        /// milliseconds, or an exception naming the current path is thrown. A TimeSpan is stored as
        /// total seconds, so 1.5 minutes becomes 90.
        /// </summary>
        protected override void OnVisitValue(MemberInfo member, object value)
        {
            if (value is string strValue)
            {
                SetValue(member, new SqlPropertyStringValue(strValue));
            }
            else if (TypeHelper.IsNumeric(value.GetType()))
            {
                SetValue(member, new SqlPropertyDecimalValue(Convert.ToDecimal(value, System.Globalization.CultureInfo.InvariantCulture)));
            }
            else if (value is DateTime dateTime)
            {
                if (!DateTimeHelper.IsUtc(dateTime))
                {
                    throw new InvalidOperationException(StringHelper.FormatCurrentCulture(
                        SqlResources.DateTimeMemberIsNotUtc,
                        CurrentPath));
                }

                if (DateTimeHelper.HasMilliseconds(dateTime))
                {
                    throw new InvalidOperationException(StringHelper.FormatCurrentCulture(
                        SqlResources.DateTimeMemberContainsMilliseconds,
                        CurrentPath));
                }

                // Because the date is UTC, the resulting offset is zero.
                SetValue(member, new SqlPropertyDateTimeValue(new DateTimeOffset((DateTime)value)));
            }
            else if (value is TimeSpan span)
            {
                SetValue(member, new SqlPropertyDecimalValue((decimal)span.TotalSeconds));
            }
            else if (value is Guid guid)
            {
                SetValue(member, new SqlPropertyGuidValue(guid));
            }
            else if (value is Geometry geometry)
            {
                SetValue(member, new SqlPropertyGeometryValue(geometry));
            }
        }

        /// <summary>
        /// A collection gets its own value with a fresh id, set on the member like any other value
        /// before its strategy is pushed, so element values land in the collection rather than on
        /// the property row. It is versioned only in a configuration context when the member's
        /// attribute marks it versioned.
        /// </summary>
        protected override void OnVisitCollectionStart(MemberInfo member, IEnumerable collection)
        {
            var collectionValue = new SqlPropertyCollectionValue(Guid.NewGuid(), null);

            // Setting collection version
            if (context.IsConfiguration &&
                AttributesCache.Get<ConfigurationPersistableAttribute>(member,
                    true)?.IsVersioned == true)
            {
                collectionValue.Version = context.ConfigurationVersionId;
            }

            SetValue(member, collectionValue);
            currentSetterValueStrategies.Push(new CollectionSetterValueStrategy(collectionValue));
        }

        /// <summary>
        /// Each element first appends an empty slot and moves the strategy's index to it, so the
        /// element's value hooks fill that slot; an element that sets nothing leaves null there.
        /// </summary>
        protected override bool OnVisitCollectionElement(MemberInfo member, IEnumerable collection, int index,
            object element)
        {
            ((CollectionSetterValueStrategy)currentSetterValueStrategies.Peek()).AddNewValue();
            return base.OnVisitCollectionElement(member, collection, index, element);
        }

        /// <summary>
        /// Popping restores the member's property strategy; the collection's hash is updated once
        /// all elements are in.
        /// </summary>
        protected override void OnVisitCollectionEnd(MemberInfo member, IEnumerable collection)
        {
            ((CollectionSetterValueStrategy)currentSetterValueStrategies.Pop()).UpdateHashCode();
        }

        /// <summary>
        /// Embedded entities are serialized exactly like inner objects.
        /// </summary>
        protected override void OnVisitEmbeddedEntityStart(MemberInfo member, EntityBase entity)
        {
            OnVisitInnerObjectStart(member, entity);
        }

        protected override void OnVisitEmbeddedEntityEnd(MemberInfo member, EntityBase entity)
        {
            OnVisitInnerObjectEnd(member, entity);
        }

        /// <summary>
        /// Rejects an object already serialized in this tree, reporting the current path, the first
        /// path and the root id. IObjectBase objects keep their id and get a new one only when it
        /// is empty, which changes the object itself; other objects get a fresh id each time. The
        /// inner row is added flat to the root's InnerObjects, linked from the parent's value, and
        /// pushed so its members go into it until OnVisitInnerObjectEnd pops it.
        /// </summary>
        protected override void OnVisitInnerObjectStart(MemberInfo member, object obj)
        {
            if (innerObjects.TryGetValue(obj, out var firstOccurrence))
            {
                throw new NotSupportedException(StringHelper.FormatCurrentCulture(
                    SqlResources.SerializationOfSameReferenceNotSupported,
                    CurrentPath,
                    firstOccurrence,
                    rootObject.Id));
            }

            innerObjects.Add(obj, CurrentPath.ToString());

            Guid objectId;

            if (obj is IObjectBase baseObject)
            {
                if (baseObject.Id == Guid.Empty)
                {
                    baseObject.Id = Guid.NewGuid();
                }

                objectId = baseObject.Id;
            }
            else
            {
                objectId = Guid.NewGuid();
            }

            var innerObject = new SqlObjectRow(obj.GetType(), objectId, rootObject.Id);
            innerObject.Version = context.ConfigurationVersionId;
            rootObject.InnerObjects.Add(innerObject);
            CurrentSetterValueStrategy.SetValue(new SqlPropertyInnerObjectValue(innerObject)
            {Version = context.ConfigurationVersionId});
            currentObjects.Push(innerObject);
        }

        protected override void OnVisitInnerObjectEnd(MemberInfo member, object obj)
        {
            currentObjects.Pop();
        }

        /// <summary>
        /// In a configuration context, a member whose ConfigurationPersistable attribute is
        /// versioned gets the current configuration version stamped on its value before it is
        /// stored.
        /// </summary>
        private void SetValue(MemberInfo member, ISqlPropertyValue propertyValue)
        {
            // Setting object version
            if (context.IsConfiguration)
            {
                var configPersistableAttribute =
                    AttributesCache.Get<ConfigurationPersistableAttribute>(member, true);

                if (configPersistableAttribute is not null &&
                    configPersistableAttribute.IsVersioned)
                {
                    propertyValue.Version = context.ConfigurationVersionId;
                }
            }

            CurrentSetterValueStrategy.SetValue(propertyValue);
        }

        /// <summary>
        /// Writes values straight into one property row; each member start creates a new one.
        /// </summary>
        private sealed class PropertySetterValueStrategy : IPropertySetterValueStrategy
        {
            private SqlPropertyRow currentProperty;

            public PropertySetterValueStrategy(SqlPropertyRow property)
            {
                ValidationHelper.IsNotNull(property, nameof(property));

                currentProperty = property;
            }

            public void SetValue(ISqlPropertyValue value)
            {
                ValidationHelper.IsNotNull(value, nameof(value));

                currentProperty.Value = value;
            }
        }

        /// <summary>
        /// Starts its slot index at -1, so the first AddNewValue moves it to 0; SetValue always
        /// writes into the most recently added slot.
        /// </summary>
        private sealed class CollectionSetterValueStrategy : IPropertySetterValueStrategy
        {
            private readonly SqlPropertyCollectionValue currentCollection;
            private int currentElementIndexValue;

            public CollectionSetterValueStrategy(SqlPropertyCollectionValue collection)
            {
                ValidationHelper.IsNotNull(collection, nameof(collection));

                currentCollection = collection;
                currentElementIndexValue = -1;
            }

            public void AddNewValue()
            {
                currentElementIndexValue++;
                currentCollection.Values.Add(null);
            }

            public void SetValue(ISqlPropertyValue value)
            {
                ValidationHelper.IsNotNull(value, nameof(value));

                currentCollection.Values[currentElementIndexValue] = value;
            }

            public void UpdateHashCode()
            {
                currentCollection.UpdateHashCode();
            }
        }

        private interface IPropertySetterValueStrategy
        {
            void SetValue(ISqlPropertyValue value);
        }
    }
}
