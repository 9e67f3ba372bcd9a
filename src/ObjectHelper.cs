namespace FendaVia.Em2s
{
    using NetTopologySuite.Geometries;
    using FendaVia.Em2s.Configuration;
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Helpers for object manipulations.
    /// </summary>
    public static partial class ObjectHelper
    {
        /// <summary>
        /// Types managed by default (treated like a value type).
        /// </summary>
        private static readonly Type[] ManagedTypes = new Type[] { typeof(string), typeof(DateTime), typeof(TimeSpan), typeof(Guid), typeof(decimal), typeof(Geometry) };

        /// <summary>
        /// Dictionary of all members of a given <see cref="Type"/>.
        /// </summary>
        private static readonly ConcurrentDictionary<IObjectVisitorContext, TypeMembers> typeMembers = new ConcurrentDictionary<IObjectVisitorContext, TypeMembers>();

        /// <summary>
        /// Dictionary of getter methods for object properties.
        /// </summary>
        private static readonly ConcurrentDictionary<MemberInfo, Func<object, object>> getValueFunctions = new ConcurrentDictionary<MemberInfo, Func<object, object>>();

        /// <summary>
        /// Dictionary of compiled getter methods for <see cref="IObjectBase"/> entity references.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, Func<object, IReadOnlyCollection<Guid>>> CacheEntityReferencesGetter = new();

        private static readonly ConstructorInfo HashSetGuidConstructor = typeof(HashSet<Guid>).GetConstructor(Array.Empty<Type>());
        private static readonly MethodInfo HashSetGuidAdd = typeof(HashSet<Guid>).GetMethod(nameof(HashSet<Guid>.Add));
        private static readonly MethodInfo EnumerableGetEnumerator = typeof(IEnumerable).GetMethod(nameof(IEnumerable.GetEnumerator));
        private static readonly MethodInfo EnumeratorMoveNext = typeof(IEnumerator).GetMethod(nameof(IEnumerator.MoveNext));
        private static readonly MethodInfo DisposableDispose = typeof(IDisposable).GetMethod(nameof(IDisposable.Dispose));
        private static readonly MethodInfo ObjectHelperGetEntityDependencyIds = typeof(ObjectHelper).GetMethod(nameof(GetObjectDependencyIds));
        private static readonly MethodInfo TypeIsAssignableFrom = typeof(Type).GetMethod(nameof(Type.IsAssignableFrom));
        private static readonly MethodInfo ObjectGetType = typeof(object).GetMethod(nameof(GetType));

        private static readonly PropertyInfo EnumeratorCurrent = typeof(IEnumerator).GetProperty(nameof(IEnumerator.Current));
        private static readonly PropertyInfo EntityReferenceId = typeof(EntityReference).GetProperty(nameof(EntityReference.Id));
        private static readonly PropertyInfo GuidValue = typeof(Guid?).GetProperty(nameof(Nullable<Guid>.Value));

        /// <summary>
        /// Applies the values of an object to another same type object.
        /// </summary>
        /// <typeparam name="T">The type of the objects to compare (has to be a reference type).</typeparam>
        /// <param name="obj">The object to compare with the changed one.</param>
        /// <param name="changed">The changed object.</param>
        /// <param name="context">The context of the object copy operation.</param>
        /// <exception cref="InvalidOperationException"><paramref name="obj"/> is different type of <paramref name="changed"/>.</exception>
        public static void ApplyValues<T>(T obj, T changed, IObjectVisitorContext context)
            where T : class, IObjectBase
        {
            ValidationHelper.IsNotNull(obj, nameof(obj));
            ValidationHelper.IsNotNull(changed, nameof(changed));
            ValidationHelper.IsNotNull(context, nameof(context));

            ApplyValues(obj, changed, context, ignoreNullValues: false);
        }

        /// <summary>
        /// Applies the values of an object to another same type object.
        /// </summary>
        /// <typeparam name="T">The type of the objects to compare (has to be a reference type).</typeparam>
        /// <param name="object">The object to compare with the changed one.</param>
        /// <param name="changed">The changed object.</param>
        /// <param name="context">The context of the object copy operation.</param>
        /// <param name="ignoreNullValues">if set to <c>true</c> property with null value won't be copied.</param>
        /// <exception cref="InvalidOperationException"><paramref name="object"/> is different type of <paramref name="changed"/>.</exception>
        public static void ApplyValues<T>(T @object, T changed, IObjectVisitorContext context, bool ignoreNullValues)
            where T : class, IObjectBase
        {
            ValidationHelper.IsNotNull(@object, nameof(@object));
            ValidationHelper.IsNotNull(changed, nameof(changed));
            ValidationHelper.IsNotNull(context, nameof(context));

            ApplyValue(@object, changed, context, new Dictionary<object, object>(), ignoreNullValues);
        }

        /// <summary>
        /// Gets the references in the specified object.
        /// </summary>
        /// <param name="obj">The object to search for references.</param>
        /// <returns>A collection of references. It does not imply that all references are not null, they could also be uninitialized.</returns>
        public static EntityReferenceProperty[] GetEntityReferences(this IObjectBase obj, IObjectVisitorContext visitorContext)
        {
            ValidationHelper.IsNotNull(obj, nameof(obj));
            ValidationHelper.IsNotNull(visitorContext, nameof(visitorContext));

            return EntityReferenceVisitor.GetEntityReferences(obj, visitorContext);
        }

        /// <summary>
        /// Gets all entity references inside the parameter object
        /// </summary>
        /// <param name="entity">The object to search reference inside.</param>
        /// <returns>A collection of entity reference identifier.</returns>
        public static IReadOnlyCollection<Guid> GetObjectDependencyIds(object entity)
        {
            if (entity == null)
            {
                return Array.Empty<Guid>();
            }

            Type objectType = entity.GetType();
            // Value types and strings cannot hold entity references, so they end the recursion
            // early.
            if (objectType.IsValueType || objectType == typeof(string))
            {
                return Array.Empty<Guid>();
            }

            // Collections are flattened item by item, and the set removes ids found more than
            // once.
            if (objectType.IsAssignableTo(typeof(IEnumerable)))
            {
                var idSet = new HashSet<Guid>();
                foreach (var item in (IEnumerable)entity)
                {
                    idSet.AddRange(GetObjectDependencyIds(item));
                }

                return idSet;
            }

            // The getter is compiled once per type and cached. Two threads may build the same
            // getter at once; the last write wins, and both results are equal.
            if (!CacheEntityReferencesGetter.TryGetValue(objectType, out var getValueFunc))
            {
                CacheEntityReferencesGetter[objectType] = getValueFunc = BuildEntityReferenceGetter(objectType);
            }

            return getValueFunc(entity);
        }

        /// <summary>
        /// Deletes the references of the specified reference in the specified object.
        /// </summary>
        /// <param name="object">The object that owns the references.</param>
        /// <param name="reference">The references to delete.</param>
        /// <param name="context">The context describing how visit and modify the parameter object.</param>
        public static void DeleteReferences(IObjectBase @object, IObjectBase reference, IObjectVisitorContext context)
        {
            ValidationHelper.IsNotNull(@object, nameof(@object));
            ValidationHelper.IsNotNull(reference, nameof(reference));

            // Embedded entities of the reference are deleted along with it, so their ids are
            // gathered recursively and the reference's own id is added.
            var embeddedEntities = GetEmbeddedEntities(reference, context);
            var recursiveEmbeddedEntities = embeddedEntities.RecursiveSelect(embeddedEntity => embeddedEntity.Children);
            ICollection<Guid> referenceIds = recursiveEmbeddedEntities.Where(r => r.Instance != null)
                                                                      .Select(embeddedEntity => ((IObjectBase)embeddedEntity.Instance).Id)
                                                                      .Union(reference.Id.AsEnumerable())
                                                                      .ToArray();
            EntityReferenceRemover.DeleteReferences(@object, referenceIds, context);
        }

        /// <summary>
        /// Gets the embedded entities.
        /// Only those that does not meet the embedded criterion will be returned.
        /// The others will be recursively searched for.
        /// </summary>
        /// <param name="object">The object to search embedded entities in.</param>
        /// <param name="visitorContext">The context.</param>
        /// <returns>A colelction of embedded entities.</returns>
        public static IEnumerable<EmbeddedEntityProperty> GetEmbeddedEntities(this IObjectBase @object, IObjectVisitorContext visitorContext)
        {
            ValidationHelper.IsNotNull(@object, nameof(@object));
            ValidationHelper.IsNotNull(visitorContext, nameof(visitorContext));

            return EmbeddedEntityVisitor.GetEmbeddedEntities(@object, visitorContext);
        }

        /// <summary>
        /// Flattens the <paramref name="entities"/> so that each <paramref name="entities"/> and its embedded entities are returned as an <see cref="IEntityBase"/>.
        /// </summary>
        /// <param name="entities">The entity collection to flatten.</param>
        /// <returns>A collection of each <paramref name="entities"/> and its embedded entities.</returns>
        public static IEnumerable<IEntityBase> FlattenEmbeddedEntities(IEnumerable<IObjectBase> entities, IObjectVisitorContext context)
        {
            ValidationHelper.AllItemsAreNotNull(entities, nameof(entities));
            ValidationHelper.IsNotNull(context, nameof(context));

            ICollection<IEntityBase> output = new List<IEntityBase>();
            foreach (var entity in entities)
            {
                output.Add((IEntityBase)entity);
                // Embedded entities are flattened in tree order after their root. Each embedded
                // EntityBase gets the root entity as parent, not its direct container.
                output.AddRange(EmbeddedEntityVisitor.GetEmbeddedEntities((IEntityBase)entity, context)
                                                     .RecursiveSelect(embeddedEntity => embeddedEntity.Children)
                                                     .Where(property => property.Instance != null)
                                                     .Select(property =>
                                                             {
                                                                 if (property.Instance is EntityBase embeddedEntity &&
                                                                     entity is EntityBase baseEntity)
                                                                 {
                                                                     embeddedEntity.Parent = baseEntity;
                                                                 }

                                                                 return property.Instance;
                                                             }));
            }

            return output;
        }

        /// <summary>
        /// Gets a property value from an object with a path.
        /// </summary>
        /// <param name="entityReferenceProperty">The entity reference Property.</param>
        /// <param name="obj">The object to explore.</param>
        /// <param name="ignoreFinalIndex">To ignore index of collection.</param>
        /// <returns>The value of the property.</returns>
        public static object GetPropertyValue(EntityReferenceProperty entityReferenceProperty, object obj, bool ignoreFinalIndex = false)
        {
            // With ignoreFinalIndex a trailing index is cut off. For example "Items[2]" becomes
            // "Items", so the collection comes back instead of one element.
            var path = ignoreFinalIndex && entityReferenceProperty.Path.EndsWith(']')
                ? entityReferenceProperty.Path[..entityReferenceProperty.Path.LastIndexOf('[')]
                : entityReferenceProperty.Path;
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            var regex = GetPropertyPathRegex();
            // Each dotted segment is a property name with an optional index, for example
            // "Lines[3].Owner" gives the third-index element of Lines, then its Owner.
            var names = path.Split(".");
            foreach (var name in names)
            {
                var match = regex.Match(name);
                if (!match.Success || match.Groups.Count < 2)
                {
                    throw new InvalidOperationException("Cannot get property name from " + name);
                }

                var propertyName = match.Groups["name"].Value;
                var objectType = EntityReflectionHelpers.GetProperty(obj.GetType(), propertyName);
                if (objectType == null)
                {
                    throw new InvalidOperationException("Cannot get property " + propertyName + " of type " + obj.GetType().FullName);
                }

                obj = objectType.GetValue(obj);
                var indexValue = match.Groups["index"].Value;
                if (!string.IsNullOrWhiteSpace(indexValue))
                {
                    // After an index the lookup goes on from the element picked out of the
                    // collection.
                    obj = GetObjectInCollection(obj, indexValue, propertyName);
                }
            }

            return obj;
        }

        private static object GetObjectInCollection(object obj, string indexValue, string propertyName)
        {
            if (!int.TryParse(indexValue, out var index))
            {
                throw new InvalidOperationException("Cannot get index from " + indexValue);
            }

            // Lists are indexed directly. Other enumerables are walked, so their cost grows with
            // the index.
            if (obj is IList list)
            {
                if (index >= list.Count)
                {
                    throw new InvalidOperationException($"Index {index} out of bound of {propertyName}");
                }

                return list[index];
            }

            if (obj is not IEnumerable enumerable)
            {
                throw new InvalidOperationException("Cannot iterate over " + propertyName);
            }

            var enumerator = enumerable.GetEnumerator();
            // The loop starts at -1 so MoveNext runs index + 1 times. For index 2 it runs three
            // times and leaves Current on the third element.
            for (int i = -1; i < index; i++)
            {
                if (!enumerator.MoveNext())
                {
                    throw new InvalidOperationException($"Index {index} out of bound of {propertyName}");
                }
            }

            obj = enumerator.Current;
            (enumerator as IDisposable)?.Dispose();
            return obj;
        }

        /// <summary>
        /// Gets the fields and properties of a specifed.
        /// </summary>
        /// <param name="objectType">The object type to get members from.</param>
        /// <param name="context">The context used to determine whether a member is discoverable.</param>
        /// <returns>A collection of fields and properties of the specifed <see cref="Type"/>.</returns>
        internal static IEnumerable<MemberInfo> GetMembers(Type objectType, IObjectVisitorContext context)
        {
            ValidationHelper.IsNotNull(objectType, nameof(objectType));
            ValidationHelper.IsNotNull(context, nameof(context));

            // Member lists are cached per context, since each context can decide differently which
            // members are discoverable.
            var members = typeMembers.GetOrAdd(context, c => new TypeMembers(c));
            return members.GetMembers(objectType);
        }

        /// <summary>
        /// Gets the value from a field or property using a getter method.
        /// If the getter method does not exist, then one is generated by using LINQ Expression.
        /// </summary>
        /// <param name="obj">The object to get the value from.</param>
        /// <param name="member">The metadata of the member (field or property) to retrieve the value from.</param>
        /// <returns>The value of the field or property of the specified object.</returns>
        internal static object GetValue(object obj, MemberInfo member)
        {
            ValidationHelper.IsNotNull(obj, nameof(obj));
            ValidationHelper.IsNotNull(member, nameof(member));

            // Getters are compiled once per member and cached, so reflection cost is paid only on
            // first use.
            var getValue = getValueFunctions.GetOrAdd(member, BuildGetValueFunction);
            return getValue(obj);
        }

        [GeneratedRegex(@"(?'name'\w+)(\[(?'index'\d+)\])*", RegexOptions.Compiled)]
        private static partial Regex GetPropertyPathRegex();

        /// <summary>
        /// Builds a function capable of retrieving entity references from an object of type <paramref name="type"/>.
        /// </summary>
        /// <param name="type">The type of the object.</param>
        /// <returns>The function compiled.</returns>
        private static Func<object, IReadOnlyCollection<Guid>> BuildEntityReferenceGetter(Type type)
        {
            var result = Expression.Variable(typeof(HashSet<Guid>));
            var paramExpr = Expression.Parameter(typeof(object));
            var entity = Expression.Parameter(type);
            List<Expression> expressions =
            [
                Expression.Assign(entity, Expression.Convert(paramExpr, type)),
                Expression.Assign(result, Expression.New(HashSetGuidConstructor)),
            ];
            // A reference type yields just its own id when that id is not null. Other types
            // recurse into every reference-typed property through GetObjectDependencyIds.
            if (type.IsEntityReference())
            {
                var member = Expression.Property(entity, EntityReferenceId);
                expressions.Add(AddGuidExpr(member));
            }
            else
            {
                // The cast assumes the members found by this context are all properties.
                expressions.AddRange(GetMembers(type, ConfigurationPersistableObjectVisitorContext.Instance)
                                            .Cast<PropertyInfo>()
                                            .Where(p => !p.PropertyType.IsValueType)
                                            .Select(property => AddAllEntityReferenceExpr(property)));
            }

            expressions.Add(result);

            return Expression.Lambda<Func<object, IReadOnlyCollection<Guid>>>(
                Expression.Block(new[] {entity, result}, expressions),
                paramExpr).Compile();

            // Each property value goes back through GetObjectDependencyIds, so nested objects and
            // collections are searched too. The items are read as nullable Guids and null ids are
            // skipped.
            Expression AddAllEntityReferenceExpr(PropertyInfo property) => ForEach(
                Expression.Call(ObjectHelperGetEntityDependencyIds, Expression.Property(entity, property)),
                value => AddGuidExpr(Expression.Convert(value, typeof(Guid?))));

            Expression AddGuidExpr(Expression value) => Expression.IfThen(
                Expression.NotEqual(value, Expression.Constant(null)),
                Expression.Call(result, HashSetGuidAdd, Expression.Property(value, GuidValue)));
        }

        /// <summary>
        /// This builds a foreach inside an expression tree: loop on MoveNext, break when it returns
        /// false, then dispose the enumerator only if its runtime type implements IDisposable.
        /// </summary>
        private static Expression ForEach(Expression collection, Func<Expression, Expression> elementCallback)
        {
            var enumerator = Expression.Variable(typeof(IEnumerator));
            var loopLabel = Expression.Label();
            return
                Expression.Block(new[] { enumerator },
                                 Expression.Assign(enumerator, Expression.Call(collection, EnumerableGetEnumerator)),
                                 Expression.Loop(
                                                 Expression.IfThenElse(
                                                                       Expression.IsTrue(Expression.Call(enumerator, EnumeratorMoveNext)),
                                                                       elementCallback(Expression.Property(enumerator, EnumeratorCurrent)),
                                                                       Expression.Break(loopLabel)),
                                                 loopLabel),
                                 Expression.IfThen(Expression.Call(Expression.Constant(typeof(IDisposable)), TypeIsAssignableFrom, Expression.Call(enumerator, ObjectGetType)),
                                                   Expression.Call(Expression.Convert(enumerator, typeof(IDisposable)), DisposableDispose)));
        }

        /// <summary>
        /// Builds a compiled getter method for the specified <see cref="MemberInfo"/>.
        /// </summary>
        /// <param name="member">The member information.</param>
        /// <returns>A compiled method to retreive the value of a field or property of an object instance.</returns>
        private static Func<object, object> BuildGetValueFunction(MemberInfo member)
        {
            var between = Expression.Parameter(typeof(object), "object");
            return Expression.Lambda<Func<object, object>>(
                Expression.Convert(
                    Expression.MakeMemberAccess(
                        Expression.Convert(between, member.ReflectedType),
                        member),
                    typeof(object)),
                StringHelper.FormatInvariantCulture("{0}.GetValueOf{1}", member.ReflectedType, member.Name),
                between.AsEnumerable())
                .Compile();
        }

        private static object ApplyValue(object currentValue, object changedValue, IObjectVisitorContext context, 
                                         IDictionary<object, object> visitedObjects, bool ignoreNullValues)
        {
            // A null changed value clears the target unless ignoreNullValues is set, in which case
            // the current value is kept.
            if (changedValue == null)
            {
                return ignoreNullValues ? currentValue : null;
            }

            var valueType = changedValue.GetType();

            // Primitives, enums and the managed types (string, DateTime, TimeSpan, Guid, decimal,
            // Geometry) are taken as whole values, not copied member by member.
            if (valueType.IsPrimitive || valueType.IsEnum || IsManagedType(valueType))
            {
                return changedValue;
            }

            // Entity references are checked before the collection branch so that the reference is
            // merged by id and embedding rather than walked as an ordinary object.
            if (ReflectionHelper.IsAssignableFromGenericType(valueType, typeof(EntityReference<>)))
            {
                // specific management for entity reference comparison.
                return ApplyValueEntityReference((IEntityReference)currentValue, (IEntityReference)changedValue, context, visitedObjects, ignoreNullValues);
            }

            // Only the underlying reference collection of an entity collection is merged; the
            // wrapper itself is kept or created once.
            if (ReflectionHelper.IsAssignableFromGenericType(valueType, typeof(EntityCollection<>)))
            {
                if (currentValue == null)
                {
                    currentValue = ReflectionHelper.InstantiateOrGetUninitialized(valueType);
                }

                ApplyValue(((IEntityCollection)currentValue).EntityReferenceCollection, ((IEntityCollection)changedValue).EntityReferenceCollection, context, visitedObjects, ignoreNullValues);
                return currentValue;
            }

            // This branch casts both values to IList, so a collection type matched here must also
            // implement IList.
            if (ReflectionHelper.IsAssignableFromGenericType(valueType, typeof(ICollection<>)))
            {
                return ApplyValueCollection((IList)currentValue, (IList)changedValue, context, visitedObjects, ignoreNullValues);
            }

            return ApplyValueObject(currentValue, changedValue, context, visitedObjects, ignoreNullValues);
        }

        private static bool IsManagedType(Type valueType)
        {
            foreach (var managedType in ManagedTypes)
            {
                if (managedType.IsAssignableFrom(valueType))
                {
                    return true;
                }
            }

            return false;
        }

        private static object ApplyValueObject(object currentObject, object changedObject, IObjectVisitorContext context, 
                                               IDictionary<object, object> visitedObjects, bool ignoreNullValues)
        {
            // The visited map links each changed object to its target. This keeps cycles and
            // shared references from recursing forever and makes a shared source object map to one
            // shared target.
            if (visitedObjects.TryGetValue(changedObject, out var value))
            {
                return value;
            }

            if (currentObject == null)
            {
                currentObject = ReflectionHelper.InstantiateOrGetUninitialized(changedObject.GetType());
            }
            else if (currentObject.GetType() != changedObject.GetType())
            {
                // if the current object has another type it gets replaced by a new instance of the changed type.
                currentObject = ReflectionHelper.InstantiateOrGetUninitialized(changedObject.GetType());
            }

            // The mapping is registered before the members are visited, so a cycle back to this
            // object returns the target still being filled instead of recursing.
            visitedObjects.Add(changedObject, currentObject);

            foreach (var member in GetMembers(changedObject.GetType(), context))
            {
                var current = GetValue(currentObject, member);
                var changed = GetValue(changedObject, member);
                var newObject = ApplyValue(current, changed, context, visitedObjects, ignoreNullValues);
                // Only changed values are written back, which avoids needless setter calls on
                // members whose value is unchanged.
                if (!object.Equals(current, newObject))
                {
                    SetValue(currentObject, member, newObject);
                }
            }

            return currentObject;
        }

        private static IList ApplyValueCollection(IList currentCollection, IList changedCollection, IObjectVisitorContext context, 
                                                  IDictionary<object, object> visitedObjects, bool ignoreNullValues)
        {
            var targetType = changedCollection.GetType();
            IList targetCollection;
            // Arrays cannot grow or shrink, so a new array of the changed length is made when
            // sizes differ. A list is reused in place and resized by the two loops below.
            if (targetType.IsArray && (currentCollection == null || currentCollection.Count != changedCollection.Count))
            {
                targetCollection = (IList)Array.CreateInstance(targetType.GetElementType(), changedCollection.Count);
            }
            else if (currentCollection == null)
            {
                targetCollection = (IList)ReflectionHelper.InstantiateOrGetUninitialized(targetType);
            }
            else
            {
                targetCollection = currentCollection;
            }

            // Items are merged position by position. Current items at the same index are updated
            // in place; extra changed items are appended, built from null so a fresh instance is
            // made.
            for (int i = 0; i < changedCollection.Count; i++)
            {
                if (i < targetCollection.Count)
                {
                    targetCollection[i] = ApplyValue(targetCollection[i], changedCollection[i], context, visitedObjects, ignoreNullValues);
                }
                else
                {
                    targetCollection.Add(ApplyValue(null, changedCollection[i], context, visitedObjects, ignoreNullValues));
                }
            }

            // Trailing items beyond the changed count are removed from the end backwards so
            // earlier indexes stay valid. Arrays skip this because their length already matches.
            if (!targetType.IsArray)
            {
                for (int i = targetCollection.Count - 1; i >= changedCollection.Count; i--)
                {
                    targetCollection.RemoveAt(i);
                }
            }

            return targetCollection;
        }

        private static IEntityReference ApplyValueEntityReference(IEntityReference currentReference, IEntityReference changedReference, IObjectVisitorContext context, 
                                                                  IDictionary<object, object> visitedObjects, bool ignoreNullValues)
        {
            currentReference ??= (IEntityReference)ReflectionHelper.InstantiateOrGetUninitialized(changedReference.GetType());

            // The embedded flag is copied first because it decides below whether the instance is
            // merged member by member or just replaced.
            currentReference.IsEmbedded = changedReference.IsEmbedded;
            if (changedReference.Instance != null)
            {
                // An embedded instance is owned by the reference, so it is merged deeply and given
                // the reference id. A non-embedded instance is only swapped when the id differs,
                // leaving a loaded instance alone for the same id.
                if (changedReference.IsEmbedded)
                {
                    // This path reads Id.Value, so an embedded reference with an instance needs a
                    // non-null id.
                    var newInstance = (IEntityBase)ApplyValueObject(currentReference.Instance, changedReference.Instance, context, visitedObjects, ignoreNullValues);
                    newInstance.Id = changedReference.Id.Value;
                    currentReference.Instance = newInstance;
                }
                else if (currentReference.Id != changedReference.Id.Value)
                {
                    currentReference.Instance = changedReference.Instance;
                }
            }
            else if (currentReference.Id != changedReference.Id)
            {
                currentReference.Instance = null;
                currentReference.Id = changedReference.Id;
            }

            // The owner id is always copied, whatever branch above ran.
            currentReference.OwnerId = changedReference.OwnerId;

            return currentReference;
        }

        /// <summary>
        /// Sets the field or property of an object instance with a value.
        /// </summary>
        /// <param name="obj">The object that has the field or property.</param>
        /// <param name="member">The description of the field or property.</param>
        /// <param name="value">The value to set.</param>
        private static void SetValue(object obj, MemberInfo member, object value)
        {
            if (member is FieldInfo field)
            {
                field.SetValue(obj, value);
                return;
            }

            var property = (PropertyInfo)member;
            property.SetValue(obj, value, null);
        }

        /// <summary>
        /// Utility class gathering all metadata on fields and properties of a <see cref="Type"/>.
        /// </summary>
        private sealed class TypeMembers
        {
            /// <summary>
            /// The context to determines whether a field or property is discoverable.
            /// </summary>
            private readonly IObjectVisitorContext context;

            /// <summary>
            /// The metada of the discoverable fields and properties of the <see cref="Type"/>.
            /// </summary>
            private readonly ConcurrentDictionary<Type, IReadOnlyList<MemberInfo>> members;

            /// <summary>
            /// Initializes a new instance of the <see cref="TypeMembers"/> class.
            /// </summary>
            /// <param name="context">The context to determines whether a field or property is discoverable.</param>
            public TypeMembers(IObjectVisitorContext context)
            {
                ValidationHelper.IsNotNull(context, nameof(context));

                this.context = context;
                members = new ConcurrentDictionary<Type, IReadOnlyList<MemberInfo>>();
            }

            /// <summary>
            /// Gets the discoverable fields and properties.
            /// </summary>
            /// <returns>The metada of the discoverable fields and properties of the type</returns>
            public IReadOnlyList<MemberInfo> GetMembers(Type type)
            {
                ValidationHelper.IsNotNull(type, nameof(type));

                return members.GetOrAdd(type, GetMembersInternal);
            }

            private IReadOnlyList<MemberInfo> GetMembersInternal(Type type) =>
                ReflectionHelper.GetProperties(type).Cast<MemberInfo>().Union(ReflectionHelper.GetFields(type))
                    .Where(member => !member.Name.StartsWith(typeof(IEntityReference).FullName))
                    .Where(member => context.IsDiscoverable(member))
                    .OrderBy(member => member.Name)
                    .ToArray();
        }

        /// <summary>
        /// Utility class visiting references of an entity.
        /// It removes references if the id is persent inside the parameter ids.
        /// </summary>
        private sealed class EntityReferenceRemover : ObjectVisitor
        {
            /// <summary>
            /// Identifiers to check.
            /// </summary>
            private readonly ICollection<Guid> referenceIds;

            private int currentIndex;
            private IList<int> indexesToRemove;

            private EntityReferenceRemover(ICollection<Guid> referenceIds)
            {
                ValidationHelper.IsNotNull(referenceIds, nameof(referenceIds));

                this.referenceIds = referenceIds;
            }

            /// <summary>
            /// Removes reference from <paramref name="referenceIds"/> in the parameter object.
            /// </summary>
            /// <param name="object">The object to modify.</param>
            /// <param name="referenceIds">The references identifier to delete.</param>
            /// <param name="context">The context describing how visit and modify the parameter object.</param>
            public static void DeleteReferences(IObjectBase @object, ICollection<Guid> referenceIds, IObjectVisitorContext context)
            {
                ValidationHelper.IsNotNull(@object, nameof(@object));
                ValidationHelper.IsNotNull(referenceIds, nameof(referenceIds));
                ValidationHelper.IsNotNull(context, nameof(context));

                var visitor = new EntityReferenceRemover(referenceIds);

                visitor.Visit(@object, context);
            }

            protected override void OnVisitCollectionStart(MemberInfo member, IEnumerable collection)
            {
                var elementType = CollectionHelper.GetElementType(collection.GetType());
                if (elementType.IsEntityReference())
                {
                    // A list of indexes is kept only for collections of entity references.
                    // Elsewhere a matched reference just has its id cleared.
                    this.indexesToRemove = new List<int>();
                }
            }

            protected override bool OnVisitCollectionElement(MemberInfo member, IEnumerable collection, int index, object element)
            {
                this.currentIndex = index;
                return base.OnVisitCollectionElement(member, collection, index, element);
            }

            protected override void OnVisitCollectionEnd(MemberInfo member, IEnumerable collection)
            {
                if (this.indexesToRemove != null && this.indexesToRemove.Count > 0)
                {
                    var list = collection.Cast<object>().ToList();
                    // Arrays keep their length, so matched elements lose their instance and id
                    // instead of being removed. Lists drop them, going backwards so earlier
                    // indexes stay valid.
                    if (collection.GetType().IsArray)
                    {
                        for (int i = 0; i < this.indexesToRemove.Count; i++)
                        {
                            ((IEntityReference)list[this.indexesToRemove[i]]).Instance = null;
                            ((IEntityReference)list[this.indexesToRemove[i]]).Id = null;
                        }
                    }
                    else
                    {
                        for (int i = this.indexesToRemove.Count - 1; i >= 0; i--)
                        {
                            list.RemoveAt(this.indexesToRemove[i]);
                        }
                    }

                    // The collection is refilled from the edited copy because it cannot be changed
                    // while it is being read.
                    CollectionHelper.Clear(collection);
                    CollectionHelper.Fill(collection, list);
                }

                // The reset makes references found outside any collection fall back to clearing
                // the id.
                this.indexesToRemove = null;
            }

            /// <summary>
            /// Visits the specified entity reference.
            /// </summary>
            /// <param name="member">The member that the entity reference was obtained from.</param>
            /// <param name="reference">The reference to visit.</param>
            protected override void OnVisitEntityReference(MemberInfo member, IEntityReference reference)
            {
                if (reference.Id != null && this.referenceIds.Contains(reference.Id.Value))
                {
                    if (this.indexesToRemove != null)
                    {
                        this.indexesToRemove.Add(this.currentIndex);
                    }
                    else
                    {
                        reference.Id = null;
                    }
                }
            }
        }

        /// <summary>
        /// Utility class extracting the embedded entities of an object and its dependencies.
        /// </summary>
        private sealed class EmbeddedEntityVisitor : ObjectVisitor
        {
            /// <summary>
            /// The current container.
            /// </summary>
            private readonly IObjectBase container;

            /// <summary>
            /// The stack holds the child list of the embedded entity being visited; the bottom list
            /// is the root result.
            /// </summary>
            private readonly Stack<IList<EmbeddedEntityProperty>> embeddedEntities;

            private EmbeddedEntityVisitor(IObjectBase container)
            {
                ValidationHelper.IsNotNull(container, nameof(container));

                this.container = container;
                this.embeddedEntities = new Stack<IList<EmbeddedEntityProperty>>();
            }

            public static IEnumerable<EmbeddedEntityProperty> GetEmbeddedEntities(IObjectBase @object, IObjectVisitorContext context)
            {
                var visitor = new EmbeddedEntityVisitor(@object);
                visitor.embeddedEntities.Push(new List<EmbeddedEntityProperty>()); // Root list.
                visitor.Visit(@object, context);
                return visitor.embeddedEntities.Peek();
            }

            protected override bool OnVisitMember(MemberInfo member, object value)
            {
                base.OnVisitMember(member, value);

                if (member is PropertyInfo propertyInfo && value is IEntityReference entityReference && entityReference.IsEmbedded)
                {
                    // Property could be serialized.
                    var children = new List<EmbeddedEntityProperty>();
                    var property = new EmbeddedEntityProperty(this.container, this.CurrentPath, propertyInfo, entityReference.Instance, children);
                    this.embeddedEntities.Peek().Add(property);
                    // A child list is pushed only when there is an instance to visit; the matching
                    // pop comes in OnVisitEmbeddedEntityEnd.
                    if (entityReference.Instance != null)
                    {
                        // The value could be null when it is serialized. For example, calculations.
                        this.embeddedEntities.Push(children);
                    }
                }

                return base.OnVisitMember(member, value);
            }

            protected override void OnVisitEmbeddedEntityEnd(MemberInfo member, EntityBase entity)
            {
                this.embeddedEntities.Pop();
            }
        }

        /// <summary>
        /// Utility class that visits a given <see cref="ObjectVisitor"/> and find all its references.
        /// </summary>
        private sealed class EntityReferenceVisitor : ObjectVisitor
        {
            /// <summary>
            /// The list of references found in the <see cref="ObjectVisitor"/>.
            /// </summary>
            private readonly IList<EntityReferenceProperty> properties;

            /// <summary>
            /// Initializes a new instance of the <see cref="EntityReferenceVisitor"/> class.
            /// </summary>
            private EntityReferenceVisitor()
            {
                this.properties = new List<EntityReferenceProperty>();
            }

            public static EntityReferenceProperty[] GetEntityReferences(IObjectBase obj, IObjectVisitorContext context)
            {
                ValidationHelper.IsNotNull(obj, nameof(obj));
                ValidationHelper.IsNotNull(context, nameof(context));

                var visitor = new EntityReferenceVisitor();
                visitor.Visit(obj, context);
                // Results are sorted by path so the order is stable between calls.
                return visitor.properties.OrderBy(p => p.Path).ToArray();
            }

            protected override void OnVisitEntityReference(MemberInfo member, IEntityReference reference)
            {
                this.properties.Add(new EntityReferenceProperty(
                    this.CurrentPath.ToString(),
                    (PropertyInfo)member,
                    reference));
            }
        }
    }
}
