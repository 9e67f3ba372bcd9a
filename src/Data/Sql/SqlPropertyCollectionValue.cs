/*
 * Represents a collection-typed property value: an id, an optional stored hash string and an
 * ordered list of child values. The private ValueCollection keeps each child's back-reference to
 * this collection in step with the list. Insertions and replacements attach the child with its
 * index, and removals or replacements detach the old one. GetHash combines the children's hashes,
 * and UpdateHashCode stores that hash as hex text in HashCode.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace FendaVia.Em2s.Data.Sql
{
    internal sealed class SqlPropertyCollectionValue : SqlPropertyValue
    {
        private readonly ValueCollection values;

        /// <summary>
        /// Mutable after construction, but the setter applies the same IsValidId check as the
        /// constructor.
        /// </summary>
        private Guid id;

        /// <summary>
        /// Stored as given and not checked against the children, so it only reflects them after
        /// UpdateHashCode.
        /// </summary>
        private string hashCode;

        public SqlPropertyCollectionValue(Guid id, string hashCode = null)
        {
            ValidationHelper.IsValidId(id, "id");

            this.id = id;
            this.hashCode = hashCode;
            this.values = new ValueCollection(this);
        }

        public Guid Id
        {
            get { return this.id; }
            set
            {
                ValidationHelper.IsValidId(value, "value");
                this.id = value;
            }
        }

        public string HashCode
        {
            get { return this.hashCode; }
            set { this.hashCode = value; }
        }

        public Collection<ISqlPropertyValue> Values
        {
            get { return this.values; }
        }

        public override TResult Accept<TResult>(ISqlPropertyValueVisitor<TResult> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// Concatenates each non-null child's hash bytes in list order and hashes the result.
        /// Reordering the children therefore changes the hash.
        /// </summary>
        public override byte[] GetHash()
        {
            if (this.Values == null)
            {
                return Array.Empty<byte>();
            }

            return ComputeHash(this.Values.Where(v => v != null).SelectMany(v => v.GetHash()).ToArray());
        }

        /// <summary>
        /// Calcula e guarda o hash code da colecção.
        /// </summary>
        public void UpdateHashCode()
        {
            // Two uppercase hex digits per byte, so bytes 0x0A, 0xFF become "0AFF".
            this.HashCode = String.Concat(this.GetHash().Select(b => b.ToString("X02")));
        }

        #region ValueCollection

        private sealed class ValueCollection : Collection<ISqlPropertyValue>
        {
            private readonly SqlPropertyCollectionValue collectionValue;

            public ValueCollection(SqlPropertyCollectionValue collectionValue)
            {
                ValidationHelper.IsNotNull(collectionValue, "collectionValue");

                this.collectionValue = collectionValue;
            }

            /// <summary>
            /// The index given to the child is its position at insertion time.
            /// </summary>
            protected override void InsertItem(int index, ISqlPropertyValue item)
            {
                base.InsertItem(index, item);

                if (item != null)
                {
                    item.AttachToCollection(this.collectionValue, index);
                }
            }

            protected override void RemoveItem(int index)
            {
                ISqlPropertyValue item = this.Items[index];

                base.RemoveItem(index);

                if (item != null)
                {
                    item.AttachToCollection(null);
                }
            }

            protected override void SetItem(int index, ISqlPropertyValue item)
            {
                // The old item is detached before the slot is overwritten, so it no longer points
                // at this collection.
                ISqlPropertyValue oldItem = this.Items[index];
                if (oldItem != null)
                {
                    oldItem.AttachToCollection(null);
                }

                base.SetItem(index, item);

                if (item != null)
                {
                    item.AttachToCollection(this.collectionValue, index);
                }
            }
        }

        #endregion ValueCollection
    }
}
