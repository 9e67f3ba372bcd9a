using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.ExceptionServices;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Extension methods on sequences and single items.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Gets the items of a sequence together with all their descendants, depth first: each item comes
        /// before its children, which come before the next item. A <c>null</c> children sequence counts as
        /// empty. The sequence is walked lazily.
        /// </summary>
        /// <typeparam name="T">The item type.</typeparam>
        /// <param name="source">The root items.</param>
        /// <param name="children">Gets the children of an item.</param>
        /// <returns>The items and their descendants.</returns>
        public static IEnumerable<T> RecursiveSelect<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> children)
        {
            ValidationHelper.IsNotNull(source, nameof(source));
            ValidationHelper.IsNotNull(children, nameof(children));

            return RecursiveSelectIterator(source, children);
        }

        /// <summary>
        /// Runs an action on each item of a sequence, in order.
        /// </summary>
        /// <typeparam name="T">The item type.</typeparam>
        /// <param name="source">The items.</param>
        /// <param name="action">The action.</param>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            ValidationHelper.IsNotNull(source, nameof(source));
            ValidationHelper.IsNotNull(action, nameof(action));

            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// Gets a sequence holding a single item.
        /// </summary>
        /// <typeparam name="T">The item type.</typeparam>
        /// <param name="item">The item, which may be <c>null</c>.</param>
        /// <returns>A one-item sequence.</returns>
        public static IEnumerable<T> AsEnumerable<T>(this T item)
        {
            return new[] { item };
        }

        /// <summary>
        /// Gets a read-only collection holding the items of a sequence. A <see cref="ReadOnlyCollection{T}"/>
        /// is returned as it is; any other sequence is copied, so later changes to it do not show.
        /// </summary>
        /// <typeparam name="T">The item type.</typeparam>
        /// <param name="source">The items.</param>
        /// <returns>The read-only collection.</returns>
        public static ReadOnlyCollection<T> ToReadOnlyCollection<T>(this IEnumerable<T> source)
        {
            ValidationHelper.IsNotNull(source, nameof(source));

            return source as ReadOnlyCollection<T> ?? new ReadOnlyCollection<T>(source.ToArray());
        }

        /// <summary>
        /// Gets a list as an <see cref="IReadOnlyList{T}"/>: the list itself when it is one, else a
        /// read-only view over it.
        /// </summary>
        /// <typeparam name="T">The item type.</typeparam>
        /// <param name="list">The list.</param>
        /// <returns>The read-only list.</returns>
        public static IReadOnlyList<T> AsReadOnlyList<T>(this IList<T> list)
        {
            ValidationHelper.IsNotNull(list, nameof(list));

            return list as IReadOnlyList<T> ?? new ReadOnlyCollection<T>(list);
        }

        /// <summary>
        /// Gets the items of a sequence as an array: the sequence itself when it is an array of
        /// <typeparamref name="T"/>, else a copy.
        /// </summary>
        /// <typeparam name="T">The item type.</typeparam>
        /// <param name="source">The items, or <c>null</c>.</param>
        /// <returns>The array, or <c>null</c> when <paramref name="source"/> is <c>null</c>.</returns>
        public static T[] WrapToArray<T>(this IEnumerable<T> source)
        {
            if (source == null)
            {
                return null;
            }

            return source as T[] ?? source.ToArray();
        }

        /// <summary>
        /// Gets the index of the first item of a sequence matching a predicate.
        /// </summary>
        /// <typeparam name="T">The item type.</typeparam>
        /// <param name="source">The items.</param>
        /// <param name="predicate">The predicate.</param>
        /// <returns>The index, or <c>null</c> when no item matches.</returns>
        public static int? IndexOf<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            ValidationHelper.IsNotNull(source, nameof(source));
            ValidationHelper.IsNotNull(predicate, nameof(predicate));

            var index = 0;
            foreach (var item in source)
            {
                if (predicate(item))
                {
                    return index;
                }

                index++;
            }

            return null;
        }

        /// <summary>
        /// Gets whether the items of a sequence are in ascending order of a key; equal keys may follow each
        /// other. Keys are compared with <see cref="Comparer{T}.Default"/>.
        /// </summary>
        /// <typeparam name="T">The item type.</typeparam>
        /// <typeparam name="TKey">The key type.</typeparam>
        /// <param name="source">The items.</param>
        /// <param name="keySelector">Gets the key of an item.</param>
        /// <returns><c>true</c> when no item has a key lower than the key of the item before it.</returns>
        public static bool IsOrdered<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            ValidationHelper.IsNotNull(source, nameof(source));
            ValidationHelper.IsNotNull(keySelector, nameof(keySelector));

            var comparer = Comparer<TKey>.Default;
            using (var enumerator = source.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                {
                    return true;
                }

                var previousKey = keySelector(enumerator.Current);
                while (enumerator.MoveNext())
                {
                    var key = keySelector(enumerator.Current);
                    if (comparer.Compare(previousKey, key) > 0)
                    {
                        return false;
                    }

                    previousKey = key;
                }
            }

            return true;
        }

        /// <summary>
        /// Disposes each item of a sequence, skipping <c>null</c> items. All items are disposed even when
        /// some throw; the exception is then thrown afterwards, or an <see cref="AggregateException"/> when
        /// several items threw.
        /// </summary>
        /// <typeparam name="T">The item type.</typeparam>
        /// <param name="source">The items.</param>
        public static void Dispose<T>(this IEnumerable<T> source)
            where T : IDisposable
        {
            ValidationHelper.IsNotNull(source, nameof(source));

            List<Exception> exceptions = null;
            foreach (var item in source)
            {
                try
                {
                    item?.Dispose();
                }
                catch (Exception exception)
                {
                    (exceptions ??= new List<Exception>()).Add(exception);
                }
            }

            if (exceptions == null)
            {
                return;
            }

            if (exceptions.Count == 1)
            {
                ExceptionDispatchInfo.Capture(exceptions[0]).Throw();
            }

            throw new AggregateException(exceptions);
        }

        /// <summary>
        /// Walks the items and their descendants depth first, with an explicit stack so that deep trees do
        /// not nest iterators.
        /// </summary>
        private static IEnumerable<T> RecursiveSelectIterator<T>(IEnumerable<T> source, Func<T, IEnumerable<T>> children)
        {
            var stack = new Stack<IEnumerator<T>>();
            stack.Push(source.GetEnumerator());
            try
            {
                while (stack.Count > 0)
                {
                    var enumerator = stack.Peek();
                    if (!enumerator.MoveNext())
                    {
                        stack.Pop().Dispose();
                        continue;
                    }

                    var item = enumerator.Current;
                    yield return item;

                    var itemChildren = children(item);
                    if (itemChildren != null)
                    {
                        stack.Push(itemChildren.GetEnumerator());
                    }
                }
            }
            finally
            {
                while (stack.Count > 0)
                {
                    stack.Pop().Dispose();
                }
            }
        }
    }
}
