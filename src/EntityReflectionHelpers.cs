using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Core reflection helpers for entities.
    /// </summary>
    public static class EntityReflectionHelpers
    {
        /// <summary>
        /// Gets the type of collection used by an entity collection.
        /// </summary>
        /// <param name="type">Collection type.</param>
        /// <returns>Type of collection element.</returns>
        public static Type GetElementCollectionType(Type type)
        {
            ValidationHelper.IsNotNull(type, nameof(type));
            // The element type is computed once per collection type and cached for the life of the
            // process.
            return GetValueFromCache(CacheElementCollection, type,
                a =>
                {
                    // Arrays report their element type directly; any other type must implement
                    // ICollection<T>, otherwise indexing the empty result throws. A type
                    // implementing several ICollection<T> takes the first argument found.
                    return a.IsArray ? a.GetElementType() : ReflectionHelper.GetGenericArgumentsOfType(a, typeof(ICollection<>))[0];
                });
        }

        /// <summary>
        /// Gets every entities declared by the assembly owning the given type.
        /// </summary>
        /// <param name="assembly">Assembly to search for <see cref="IEntityBase"/> types.</param>
        public static IEnumerable<Type> GetEntityTypesOfAssemblyOwningType(this Assembly assembly)
        {
            ValidationHelper.IsNotNull(assembly, nameof(assembly));
            // Create type hierarchy
            var typeHierarchy = assembly.GetTypes().Where(ty => ty.BaseType != null).GroupBy(ty => ty.BaseType.Namespace + "." + ty.BaseType.Name).ToDictionary(ty => ty.Key, ty => ty.ToArray());
            // Use a DFS to yield results
            var stack = new Stack<Type>(new Type[] { typeof(EntityBase) });
            // Each type has one base type, so the hierarchy is a tree and no type is visited
            // twice.
            while (stack.Count > 0)
            {
                var type = stack.Pop();
                if (typeHierarchy.TryGetValue(type.Namespace + "." + type.Name, out var child))
                {
                    foreach (var childType in child)
                    {
                        // Generic types are skipped from the results but still pushed, so their
                        // closed or concrete descendants are found.
                        if (!childType.IsGenericType)
                        {
                            yield return childType;
                        }
                        stack.Push(childType);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves all fields from given type.
        /// </summary>
        /// <param name="type">Type to find fields from.</param>
        /// <returns>Type fields.</returns>
        public static IEnumerable<FieldInfo> GetFields(Type type)
        {
            ValidationHelper.IsNotNull(type, nameof(type));
            // Interfaces carry no fields, so they are not looked up.
            if (type.IsInterface)
            {
                yield break;
            }
            var fields = GetMembers(type);
            foreach (var item in fields.Item1)
            {
                yield return item;
            }
        }

        /// <summary>
        /// Gets all properties owned by object and children objects.
        /// </summary>
        /// <param name="objectType">Instance of instances to search into.</param>
        /// <returns>All instances of given type owned by instance.</returns>
        public static IEnumerable<PropertyInfo> GetProperties(Type objectType)
        {
            ValidationHelper.IsNotNull(objectType, nameof(objectType));
            // Object has no members worth reporting, and stopping here keeps base type recursion
            // from caching it.
            if (objectType == typeof(object))
            {
                yield break;
            }
            var fields = GetMembers(objectType);
            foreach (var item in fields.Item2)
            {
                yield return item;
            }
        }

        /// <summary>
        /// Gets all properties of the desired type inside the given type.
        /// </summary>
        /// <param name="entityType">Object instance to search properties into.</param>
        /// <param name="propertyType">Desired type.</param>
        /// <returns>Properties matching the required type.</returns>
        public static IEnumerable<PropertyInfo> GetProperties(Type entityType, Type propertyType)
        {
            ValidationHelper.IsNotNull(entityType, nameof(entityType));
            ValidationHelper.IsNotNull(propertyType, nameof(propertyType));
            return GetProperties(entityType).Where(s => propertyType.IsAssignableFrom(s.PropertyType));
        }

        /// <summary>
        /// Gets all properties of the desired type inside the given type.
        /// </summary>
        /// <typeparam name="T">Desired type.</typeparam>
        /// <param name="instance">Object instance to search properties into.</param>
        /// <returns>Properties matching the required type.</returns>
        public static IEnumerable<PropertyInfo> GetProperties<T>(object instance)
        {
            ValidationHelper.IsNotNull(instance, nameof(instance));
            return GetProperties(instance.GetType(), typeof(T));
        }

        public static T[] GetPropertiesInstances<T>(object instance)
        {
            ValidationHelper.IsNotNull(instance, nameof(instance));
            var instances = from p in GetProperties(instance.GetType(), typeof(T))
                            select (T)p.GetValue(instance, null);
            // Properties whose value is null are dropped, so the array may be shorter than the
            // matching property count.
            return instances.Where(value => value != null).ToArray();
        }

        /// <summary>
        /// Gets a property of the given type by its name.
        /// </summary>
        /// <param name="objectType">Type to search property into.</param>
        /// <param name="name">Property name.</param>
        /// <returns>Property found or null.</returns>
        public static PropertyInfo GetProperty(Type objectType, string name)
        {
            ValidationHelper.IsNotNull(objectType, nameof(objectType));
            ValidationHelper.IsNotNull(name, nameof(name));
            // Returns null when no property matches; the name is matched by ordinal equality, case
            // sensitive.
            return GetProperties(objectType).FirstOrDefault(property => property.Name == name);
        }

        /// <summary>
        /// Gets if type given is a collection.
        /// </summary>
        /// <param name="type">Type to search.</param>
        /// <returns>True if collection, false otherwise.</returns>
        public static bool IsCollection(Type type)
        {
            ValidationHelper.IsNotNull(type, nameof(type));
            return GetValueFromCache(CacheIsCollection, type,
                a =>
                {
                    // Checked before the interface walk, which would otherwise classify byte[]
                    // through ICollection<byte>.
                    if (a == typeof(byte[]))
                    {
                        // Special case : byte[] is never a collection and serves as a blob.
                        return false;
                    }
                    // GetGenericTypeDefinition throws on non-generic types; the argument count
                    // test comes first, so only one-argument generic types reach it.
                    if (a.GetGenericArguments().Length == 1 && a.GetGenericTypeDefinition() == ICollectionType)
                    {
                        return true;
                    }
                    // Recursion through the interfaces lets a concrete type such as List<int>
                    // count as a collection when one of its interfaces is ICollection<T>.
                    // Interfaces are not generic definitions of other arity, so the checks above
                    // only match closed ICollection<T>.
                    return a.GetInterfaces().Any(IsCollection);
                });
        }

        /// <summary>
        /// Generic collection l reference
        /// </summary>
        public static bool IsEntityReferenceCollection(Type type)
        {
            if (IsCollection(type) && IsReference(GetElementCollectionType(type)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets whether type is assignable from <see cref="IEntity"/> through the generic <see cref="EntityCollection{TEntity}"/>.
        /// </summary>
        /// <param name="type">The type to check.</param>
        /// <returns>True if type is an EntityCollection.</returns>
        public static bool IsEntityCollection(Type type)
        {
            ValidationHelper.IsNotNull(type, nameof(type));
            return GetValueFromCache(CacheIsEntityCollection, type,
                (a) => (a.IsGenericType  && a.GetGenericTypeDefinition() == typeof(EntityCollection<>)));
        }

        /// <summary>
        /// Gets whether type is assignable from a collection of <see cref="IEntity"/>.
        /// </summary>
        /// <param name="type">The type to check.</param>
        /// <returns>True if type is a collection of entity.</returns>
        public static bool IsCollectionOfEntities(Type type)
        {
            ValidationHelper.IsNotNull(type, nameof(type));
            return GetValueFromCache(CacheIsCollectionOfEntity, type,
                a =>
                {
                    if (IsCollection(a) && IsReference(GetElementCollectionType(a)))
                    {
                        return true;
                    }
                    return false;
                });
        }

        /// <summary>
        /// Gets whether provided property on type is a read-only.
        /// </summary>
        /// <param name="type">Type to extract read-only attribute from.</param>
        /// <param name="propertyName">Property to check.</param>
        /// <returns>True if property is read-only.</returns>
        public static bool IsReadOnly(Type type, string propertyName)
        {
            ValidationHelper.IsNotNull(type, nameof(type));
            ValidationHelper.IsNotNull(propertyName, nameof(propertyName));
            var prop = GetProperty(type, propertyName);
            // Throws when the property does not exist, since GetProperty returns null then.
            return !prop.CanWrite;
        }

        /// <summary>
        /// Gets if provided type implements <see cref="IEntityReference"/>.
        /// </summary>
        public static bool IsReference(Type type)
        {
            ValidationHelper.IsNotNull(type, nameof(type));
            return GetValueFromCache(CacheIsReference, type, (a) => typeof(IEntityReference).IsAssignableFrom(a));
        }

        /// <summary>
        /// Gets display name from given property.
        /// </summary>
        /// <param name="property">Property to read display name.</param>
        /// <returns>Display name attribute.</returns>
        public static LocalizableString GetLocalizableDisplayName(PropertyInfo property)
        {
            ValidationHelper.IsNotNull(property, nameof(property));
            LocalizableDisplayNameAttribute name = property.GetCustomAttribute<LocalizableDisplayNameAttribute>(true);
            // A blank attribute value falls back to the member name.
            if (name != null && !string.IsNullOrWhiteSpace(name.LocalizableDisplayName))
            {
                return name.LocalizableDisplayName;
            }
            return LocalizableString.FromString(property.Name);
        }

        /// <summary>
        /// Gets display name from given property.
        /// </summary>
        /// <param name="type">Property to read display name.</param>
        /// <returns>Display name attribute.</returns>
        public static LocalizableString GetLocalizableDisplayName(Type type)
        {
            ValidationHelper.IsNotNull(type, nameof(type));
            LocalizableDisplayNameAttribute name = type.GetCustomAttribute<LocalizableDisplayNameAttribute>(true);
            if (name != null && !string.IsNullOrWhiteSpace(name.LocalizableDisplayName))
            {
                return name.LocalizableDisplayName;
            }
            // The short type name, without namespace, is used as the fallback.
            return LocalizableString.FromString(type.Name);
        }

        /// <summary>
        /// Gets all members from given object.
        /// </summary>
        /// <param name="type">Object type from search members into.</param>
        /// <returns>Members and none static values.</returns>
        private static (FieldInfo[], PropertyInfo[]) GetMembers(Type type)
        {
            ValidationHelper.IsNotNull(type, nameof(type));
            return GetValueFromCache(CacheMembers, type,
                a =>
                {
                    IEnumerable<PropertyInfo> properties = a.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    IEnumerable<FieldInfo> fields = a.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    // Interfaces and object have no base type, which ends the recursion.
                    if (a.BaseType != null)
                    {
                        // Members are merged with the whole base chain through the recursive
                        // cached call; the comparer keeps the derived member when a base declares
                        // one with the same name, so hidden and overridden members appear once.
                        properties = properties.Union(GetProperties(a.BaseType), MemberInfoByNameComparer<PropertyInfo>.Instance);
                        fields = fields.Union(GetFields(a.BaseType), MemberInfoByNameComparer<FieldInfo>.Instance);
                    }
                    // Sorted by name so callers see a stable order regardless of reflection order.
                    return (fields.OrderBy(fi => fi.Name).ToArray(),
                        properties.OrderBy(fi => fi.Name).ToArray());
                });
        }

        /// <summary>
        /// Gets cached value from dictionary or store and return given result.
        /// </summary>
        /// <typeparam name="T">Result type.</typeparam>
        /// <param name="dictionary">Dictionary cache.</param>
        /// <param name="type">Type to search in cache.</param>
        /// <param name="cacheGetter">Method to retrieve the value.</param>
        /// <returns>Result</returns>
        private static T GetValueFromCache<T>(ConcurrentDictionary<Type, T> dictionary, Type type, Func<Type, T> cacheGetter)
        {
            ValidationHelper.IsNotNull(type, nameof(type));
            ValidationHelper.IsNotNull(cacheGetter, nameof(cacheGetter));
            // A lookup followed by a separate write instead of GetOrAdd, so a getter that recurses
            // into the same cache for another type cannot deadlock.
            if (!dictionary.TryGetValue(type, out var value))
            {
                // Two threads missing the cache at the same time may both run the getter; the last
                // write wins, so getters must give the same result for the same type.
                dictionary[type] = value = cacheGetter(type);
            }
            return value;
        }

        private static readonly ConcurrentDictionary<Type, Type> CacheElementCollection = new ConcurrentDictionary<Type, Type>();
        private static readonly ConcurrentDictionary<Type, bool> CacheIsCollection = new ConcurrentDictionary<Type, bool>();
        private static readonly ConcurrentDictionary<Type, bool> CacheIsEntityCollection = new ConcurrentDictionary<Type, bool>();
        private static readonly ConcurrentDictionary<Type, bool> CacheIsCollectionOfEntity = new ConcurrentDictionary<Type, bool>();
        private static readonly ConcurrentDictionary<Type, bool> CacheIsReference = new ConcurrentDictionary<Type, bool>();
        private static readonly ConcurrentDictionary<Type, (FieldInfo[], PropertyInfo[])> CacheMembers = new ConcurrentDictionary<Type, (FieldInfo[], PropertyInfo[])>();
        private static readonly Type ICollectionType = typeof(ICollection<>);

        /// <summary>
        /// Compares two <see cref="MemberInfo" /> by their name.
        /// </summary>
        /// <typeparam name="TMemberInfo">The type of the member information.</typeparam>
        private sealed class MemberInfoByNameComparer<TMemberInfo> : IEqualityComparer<TMemberInfo>
            where TMemberInfo : MemberInfo
        {
            /// <summary>
            /// Instance of the comparer
            /// </summary>
            public static readonly MemberInfoByNameComparer<TMemberInfo> Instance = new MemberInfoByNameComparer<TMemberInfo>();

            public bool Equals(TMemberInfo x, TMemberInfo y)
            {
                if (x == null)
                {
                    // Two nulls are equal.
                    return y == null;
                }
                if (y == null)
                {
                    return false;
                }
                return string.Equals(x.Name, y.Name, StringComparison.Ordinal);
            }

            public int GetHashCode(TMemberInfo obj)
            {
                // Hashing by name matches Equals, which also compares only names.
                return obj.Name.GetHashCode();
            }
        }
    }
}
