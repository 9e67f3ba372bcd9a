using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Works on collections known only at run time: arrays, <see cref="IList"/>, <see cref="ICollection{T}"/>
    /// and entity collections.
    /// </summary>
    public static class CollectionHelper
    {
        /// <summary>
        /// The <c>Clear</c> and <c>Add</c> methods of the <see cref="ICollection{T}"/> implemented by each
        /// collection type that is not an <see cref="IList"/>; <c>null</c> when it implements none.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, (MethodInfo Clear, MethodInfo Add)?> GenericCollectionMethods =
            new ConcurrentDictionary<Type, (MethodInfo, MethodInfo)?>();

        /// <summary>
        /// Gets the element type of a collection type: the element type of an array, else the argument
        /// of the <see cref="IEnumerable{T}"/> it is or implements, else <see cref="object"/> for a
        /// non-generic <see cref="IEnumerable"/>.
        /// </summary>
        /// <param name="collectionType">The collection type.</param>
        /// <returns>The element type.</returns>
        /// <exception cref="ArgumentException">The type is not enumerable.</exception>
        public static Type GetElementType(Type collectionType)
        {
            ValidationHelper.IsNotNull(collectionType, nameof(collectionType));

            if (collectionType.IsArray)
            {
                return collectionType.GetElementType();
            }

            var arguments = ReflectionHelper.GetGenericArgumentsOfType(collectionType, typeof(IEnumerable<>));
            if (arguments.Length > 0)
            {
                return arguments[0];
            }

            if (typeof(IEnumerable).IsAssignableFrom(collectionType))
            {
                return typeof(object);
            }

            throw new ArgumentException("Type " + collectionType + " is not a collection.", nameof(collectionType));
        }

        /// <summary>
        /// Counts the elements of a collection, enumerating it only when it is not an
        /// <see cref="ICollection"/>.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <returns>The number of elements.</returns>
        public static int Count(IEnumerable collection)
        {
            ValidationHelper.IsNotNull(collection, nameof(collection));

            if (collection is ICollection nonGenericCollection)
            {
                return nonGenericCollection.Count;
            }

            var count = 0;
            var enumerator = collection.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    count++;
                }
            }
            finally
            {
                (enumerator as IDisposable)?.Dispose();
            }

            return count;
        }

        /// <summary>
        /// Removes all the elements of a collection. The elements of a fixed size list, such as an array,
        /// are set to their default value instead, the length being kept.
        /// </summary>
        /// <param name="collection">The collection: an entity collection, an <see cref="IList"/> or an <see cref="ICollection{T}"/>.</param>
        /// <exception cref="NotSupportedException">The collection cannot be cleared.</exception>
        public static void Clear(IEnumerable collection)
        {
            ValidationHelper.IsNotNull(collection, nameof(collection));

            if (collection is IEntityCollection entityCollection)
            {
                entityCollection.EntityReferenceCollection.Clear();
            }
            else if (collection is IList list)
            {
                if (list.IsFixedSize)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        list[i] = null;
                    }
                }
                else
                {
                    list.Clear();
                }
            }
            else
            {
                GetGenericCollectionMethods(collection).Clear.Invoke(collection, null);
            }
        }

        /// <summary>
        /// Adds items to a collection, in order. The items of a fixed size list, such as an array, are set
        /// from its first index instead, and must not outnumber its length.
        /// </summary>
        /// <param name="collection">The collection: an entity collection, an <see cref="IList"/> or an <see cref="ICollection{T}"/>.</param>
        /// <param name="items">The items to add; entity references for an entity collection.</param>
        /// <exception cref="NotSupportedException">Items cannot be added to the collection.</exception>
        /// <exception cref="ArgumentException">There are more items than a fixed size list can hold.</exception>
        public static void Fill(IEnumerable collection, IEnumerable items)
        {
            ValidationHelper.IsNotNull(collection, nameof(collection));
            ValidationHelper.IsNotNull(items, nameof(items));

            if (collection is IEntityCollection entityCollection)
            {
                foreach (var item in items)
                {
                    entityCollection.Add((IEntityReference)item);
                }
            }
            else if (collection is IList list)
            {
                if (list.IsFixedSize)
                {
                    var index = 0;
                    foreach (var item in items)
                    {
                        if (index >= list.Count)
                        {
                            throw new ArgumentException("The collection holds " + list.Count + " elements and cannot receive more items.", nameof(items));
                        }

                        list[index++] = item;
                    }
                }
                else
                {
                    foreach (var item in items)
                    {
                        list.Add(item);
                    }
                }
            }
            else
            {
                var add = GetGenericCollectionMethods(collection).Add;
                foreach (var item in items)
                {
                    add.Invoke(collection, new[] { item });
                }
            }
        }

        /// <summary>
        /// Creates an empty collection of the given type: an array of the given length, whose elements
        /// hold their default value, or an instance made with the parameterless constructor of the type.
        /// </summary>
        /// <param name="collectionType">The collection type, which must not be an interface or abstract.</param>
        /// <param name="count">The array length; ignored for other collections.</param>
        /// <returns>The new collection.</returns>
        public static IEnumerable Instantiate(Type collectionType, int count)
        {
            ValidationHelper.IsNotNull(collectionType, nameof(collectionType));

            if (collectionType.IsArray)
            {
                return Array.CreateInstance(collectionType.GetElementType(), count);
            }

            return (IEnumerable)ReflectionHelper.Instantiate(collectionType);
        }

        /// <summary>
        /// Adds items to a collection, in order.
        /// </summary>
        /// <typeparam name="T">The element type.</typeparam>
        /// <param name="collection">The collection.</param>
        /// <param name="items">The items to add.</param>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            ValidationHelper.IsNotNull(collection, nameof(collection));
            ValidationHelper.IsNotNull(items, nameof(items));

            if (collection is List<T> list)
            {
                list.AddRange(items);
                return;
            }

            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Adds the given items to a collection, in order.
        /// </summary>
        /// <typeparam name="T">The element type.</typeparam>
        /// <param name="collection">The collection.</param>
        /// <param name="items">The items to add.</param>
        public static void AddRange<T>(this ICollection<T> collection, params T[] items)
        {
            AddRange(collection, (IEnumerable<T>)items);
        }

        /// <summary>
        /// Gets the <c>Clear</c> and <c>Add</c> methods of the <see cref="ICollection{T}"/> implemented by a
        /// collection.
        /// </summary>
        private static (MethodInfo Clear, MethodInfo Add) GetGenericCollectionMethods(IEnumerable collection)
        {
            var methods = GenericCollectionMethods.GetOrAdd(collection.GetType(), type =>
            {
                var arguments = ReflectionHelper.GetGenericArgumentsOfType(type, typeof(ICollection<>));
                if (arguments.Length == 0)
                {
                    return null;
                }

                var collectionInterface = typeof(ICollection<>).MakeGenericType(arguments);
                return (collectionInterface.GetMethod(nameof(ICollection<object>.Clear)), collectionInterface.GetMethod(nameof(ICollection<object>.Add)));
            });

            if (methods == null)
            {
                throw new NotSupportedException("Collection type " + collection.GetType() + " is neither a list nor a generic collection.");
            }

            return methods.Value;
        }
    }
}
