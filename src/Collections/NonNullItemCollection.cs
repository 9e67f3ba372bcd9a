using System;
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.Collections
{
    /// <summary>
    /// A collection that refuses <c>null</c> items. Derived collections override <see cref="InsertItem"/>,
    /// <see cref="SetItem"/>, <see cref="Collection{T}.RemoveItem"/> and <see cref="Collection{T}.ClearItems"/>
    /// as with <see cref="Collection{T}"/>, calling the base methods to keep the check.
    /// </summary>
    /// <typeparam name="T">The item type.</typeparam>
    public class NonNullItemCollection<T> : Collection<T>
    {
        /// <summary>
        /// Creates an empty collection.
        /// </summary>
        public NonNullItemCollection()
        {
        }

        /// <summary>
        /// Inserts an item at the given index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The item, which must not be <c>null</c>.</param>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is <c>null</c>.</exception>
        protected override void InsertItem(int index, T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            base.InsertItem(index, item);
        }

        /// <summary>
        /// Replaces the item at the given index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The new item, which must not be <c>null</c>.</param>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is <c>null</c>.</exception>
        protected override void SetItem(int index, T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            base.SetItem(index, item);
        }
    }
}
