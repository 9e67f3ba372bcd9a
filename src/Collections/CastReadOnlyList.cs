using System;
using System.Collections;
using System.Collections.Generic;

namespace FendaVia.Em2s.Collections
{
    /// <summary>
    /// A live read-only view of a list as a list of another item type: each item is cast when read,
    /// and changes made to the underlying list show in the view. Reading throws
    /// <see cref="InvalidCastException"/> for an item that is not a <typeparamref name="TTo"/>.
    /// </summary>
    /// <typeparam name="TFrom">The item type of the underlying list.</typeparam>
    /// <typeparam name="TTo">The item type of the view.</typeparam>
    public sealed class CastReadOnlyList<TFrom, TTo> : IReadOnlyList<TTo>
    {
        /// <summary>
        /// The underlying list.
        /// </summary>
        private readonly IReadOnlyList<TFrom> source;

        /// <summary>
        /// Creates a view over a list.
        /// </summary>
        /// <param name="source">The underlying list.</param>
        public CastReadOnlyList(IReadOnlyList<TFrom> source)
        {
            ValidationHelper.IsNotNull(source, nameof(source));

            this.source = source;
        }

        /// <summary>
        /// Gets the number of items.
        /// </summary>
        public int Count => this.source.Count;

        /// <summary>
        /// Gets the item at the given index.
        /// </summary>
        /// <param name="index">The index.</param>
        public TTo this[int index] => (TTo)(object)this.source[index];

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
    }
}
