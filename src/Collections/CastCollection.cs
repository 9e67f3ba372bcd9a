using System;
using System.Collections;
using System.Collections.Generic;

namespace FendaVia.Em2s.Collections
{
    /// <summary>
    /// A live view of a list as a list of another item type: each item is cast when read or written, and
    /// changes made to either list show in the other. Reading throws <see cref="InvalidCastException"/> for
    /// an item that is not a <typeparamref name="TTo"/>.
    /// </summary>
    /// <typeparam name="TFrom">The item type of the underlying list.</typeparam>
    /// <typeparam name="TTo">The item type of the view.</typeparam>
    public sealed class CastCollection<TFrom, TTo> : IList<TTo>, IReadOnlyList<TTo>
    {
        /// <summary>
        /// The underlying list.
        /// </summary>
        private readonly IList<TFrom> source;

        /// <summary>
        /// Creates a view over a list.
        /// </summary>
        /// <param name="source">The underlying list.</param>
        public CastCollection(IList<TFrom> source)
        {
            ValidationHelper.IsNotNull(source, nameof(source));

            this.source = source;
        }

        /// <summary>
        /// Gets the number of items.
        /// </summary>
        public int Count => this.source.Count;

        /// <summary>
        /// Gets whether the underlying list is read-only.
        /// </summary>
        public bool IsReadOnly => this.source.IsReadOnly;

        /// <summary>
        /// Gets or sets the item at the given index.
        /// </summary>
        /// <param name="index">The index.</param>
        public TTo this[int index]
        {
            get => (TTo)(object)this.source[index];
            set => this.source[index] = (TFrom)(object)value;
        }

        /// <summary>
        /// Gets the index of an item, or -1 when the list does not hold it.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The index.</returns>
        public int IndexOf(TTo item)
        {
            return TryCast(item, out var sourceItem) ? this.source.IndexOf(sourceItem) : -1;
        }

        /// <summary>
        /// Inserts an item at the given index of the underlying list.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The item.</param>
        public void Insert(int index, TTo item)
        {
            this.source.Insert(index, (TFrom)(object)item);
        }

        /// <summary>
        /// Removes the item at the given index of the underlying list.
        /// </summary>
        /// <param name="index">The index.</param>
        public void RemoveAt(int index)
        {
            this.source.RemoveAt(index);
        }

        /// <summary>
        /// Adds an item to the underlying list.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Add(TTo item)
        {
            this.source.Add((TFrom)(object)item);
        }

        /// <summary>
        /// Removes all the items of the underlying list.
        /// </summary>
        public void Clear()
        {
            this.source.Clear();
        }

        /// <summary>
        /// Gets whether the list holds an item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns><c>true</c> when the item is found.</returns>
        public bool Contains(TTo item)
        {
            return TryCast(item, out var sourceItem) && this.source.Contains(sourceItem);
        }

        /// <summary>
        /// Copies the items to an array.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">The index of the array receiving the first item.</param>
        public void CopyTo(TTo[] array, int arrayIndex)
        {
            ValidationHelper.IsNotNull(array, nameof(array));

            if (arrayIndex < 0 || arrayIndex + this.source.Count > array.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(arrayIndex));
            }

            for (int i = 0; i < this.source.Count; i++)
            {
                array[arrayIndex + i] = this[i];
            }
        }

        /// <summary>
        /// Removes an item from the underlying list.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns><c>true</c> when the item was found and removed.</returns>
        public bool Remove(TTo item)
        {
            return TryCast(item, out var sourceItem) && this.source.Remove(sourceItem);
        }

        /// <summary>
        /// Enumerates the items, cast to <typeparamref name="TTo"/>.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator<TTo> GetEnumerator()
        {
            foreach (var item in this.source)
            {
                yield return (TTo)(object)item;
            }
        }

        /// <inheritdoc />
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Casts an item of the view to the item type of the underlying list, when it is one.
        /// </summary>
        private static bool TryCast(TTo item, out TFrom sourceItem)
        {
            if (item is TFrom cast)
            {
                sourceItem = cast;
                return true;
            }

            // A null item is looked up as the default value of the underlying item type.
            sourceItem = default;
            return item == null;
        }
    }
}
