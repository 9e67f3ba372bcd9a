/*
 * Walks an entity's object graph to collect EntityReference instances. It uses an explicit stack
 * rather than recursion and reads only the properties that
 * ReflectionHelper.GetDataMemberProperties returns. GetAllEntityReferences yields every
 * non-embedded reference it reaches. GetAllTimeSeriesReferences yields only non-embedded
 * references whose Type derives from TimeSeriesBase, and it descends into embedded references
 * through their Instance. Both methods share VisitEntityProperty to push child objects found in
 * plain properties, ICollection properties and entity-collection properties. Both are iterators,
 * so the graph is read only as the caller enumerates.
 */
using FendaVia.Em2s.TimeSeries;
using System.Collections;
using System.Reflection;

namespace FendaVia.Em2s.Entities
{
    internal static class EntityReferencesProvider
    {
        public static IEnumerable<EntityReference> GetAllEntityReferences(IEntityBase entity)
        {
            // The stack makes the walk depth-first: the last child pushed is the first one
            // examined.
            var objectsToVisit = new Stack<object>();
            objectsToVisit.Push(entity);
            while (objectsToVisit.Count > 0)
            {
                var currentObject = objectsToVisit.Pop();
                // Null children can be pushed, for example from an entity collection, and are
                // dropped here.
                if (currentObject != null)
                {
                    // An embedded reference is not yielded, but its own properties are still
                    // walked below.
                    if (currentObject is EntityReference typedObject && !typedObject.IsEmbedded)
                    {
                        yield return typedObject;
                    }
                    foreach (var propertyInfo in ReflectionHelper.GetDataMemberProperties(currentObject.GetType()))
                    {
                        VisitEntityProperty(currentObject, propertyInfo, objectsToVisit);
                    }
                }
            }
        }

        public static IEnumerable<EntityReference> GetAllTimeSeriesReferences(IEntityBase entity)
        {
            var objectsToVisit = new Stack<object>();
            objectsToVisit.Push(entity);
            while (objectsToVisit.Count > 0)
            {
                var currentObject = objectsToVisit.Pop();
                if (currentObject != null)
                {
                    if (currentObject is EntityReference typedObject)
                    {
                        // A non-embedded reference to a type other than a time series is neither
                        // yielded nor descended into through Instance, though its properties are
                        // still walked.
                        if (!typedObject.IsEmbedded && typeof(TimeSeriesBase).IsAssignableFrom(typedObject.Type))
                        {
                            yield return typedObject;
                        }
                        else if (typedObject.IsEmbedded)
                        {
                            // A nested walk starts with a fresh stack rooted at Instance, and all
                            // of its results are yielded before the outer stack continues.
                            foreach (var reference in GetAllTimeSeriesReferences(typedObject.Instance))
                            {
                                yield return reference;
                            }
                        }
                    }
                    foreach (var propertyInfo in ReflectionHelper.GetDataMemberProperties(currentObject.GetType()))
                    {
                        VisitEntityProperty(currentObject, propertyInfo, objectsToVisit);
                    }
                }
            }
        }

        private static readonly HashSet<Type> IrrelevantTypes = new() { typeof(WcfNullable<Guid>), typeof(string) };
        /// <summary>
        /// Only class types pass; structs such as Guid or int fail IsClass, and string and
        /// WcfNullable&lt;Guid&gt; are excluded explicitly.
        /// </summary>
        private static readonly Func<Type, bool> IsRelevantType = (Type type) =>
            type != null && type.IsClass && !type.IsEnum && !type.IsPrimitive && !IrrelevantTypes.Contains(type);

        /// <summary>
        /// Every property goes through all three visitors, and each visitor returns early unless
        /// the property type is its kind.
        /// </summary>
        private static void VisitEntityProperty(object @object, PropertyInfo propertyInfo, Stack<object> stack)
        {
            VisitBasicProperty(@object, propertyInfo, stack);
            VisitCollectionProperty(@object, propertyInfo, stack);
            VisitEntityCollectionProperty(@object, propertyInfo, stack);
        }

        private static void VisitBasicProperty(object @object, PropertyInfo propertyInfo, Stack<object> stack)
        {
            // Collection and entity-collection types are skipped here so that the collection
            // visitors enumerate them instead of pushing them as a single object.
            if (!IsRelevantType(propertyInfo.PropertyType) || EntityReflectionHelpers.IsCollection(propertyInfo.PropertyType) || EntityReflectionHelpers.IsEntityCollection(propertyInfo.PropertyType))
            {
                return;
            }
            var value = propertyInfo.GetValue(@object, null);
            if (value != null)
            {
                stack.Push(value);
            }
        }

        private static void VisitCollectionProperty(object @object, PropertyInfo propertyInfo, Stack<object> stack)
        {
            if (!EntityReflectionHelpers.IsCollection(propertyInfo.PropertyType))
            {
                return;
            }

            var collection = (ICollection)propertyInfo.GetValue(@object, null);
            if (collection == null)
            {
                return;
            }

            // Items are filtered by runtime type, so a collection of strings or Guids contributes
            // nothing to the walk.
            foreach (var item in collection.Cast<object>().Where(item => IsRelevantType(item.GetType())))
            {
                stack.Push(item);
            }
        }

        private static void VisitEntityCollectionProperty(object @object, PropertyInfo propertyInfo, Stack<object> stack)
        {
            if (!EntityReflectionHelpers.IsEntityCollection(propertyInfo.PropertyType))
            {
                return;
            }

            IEntityCollection collectionTyped = (IEntityCollection)propertyInfo.GetValue(@object, null);
            // A missing collection, or one whose EntityReferenceCollection is null, contributes
            // nothing.
            if (collectionTyped?.EntityReferenceCollection == null)
            {
                return;
            }

            // The references are pushed as they are, so each one is tested as an EntityReference
            // when it is popped.
            foreach (var item in collectionTyped.EntityReferenceCollection)
            {
                stack.Push(item);
            }
        }
    }
}
