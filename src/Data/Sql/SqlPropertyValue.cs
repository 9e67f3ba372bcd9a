using System;
using System.Security.Cryptography;

namespace FendaVia.Em2s.Data.Sql
{
    /// <summary>
    /// The base of the stored property values: the collection and index an item belongs to, the
    /// configuration version a value starts in, the draft flags of a user's value, and a hash of
    /// the content by which two values are compared.
    /// </summary>
    internal abstract class SqlPropertyValue : ISqlPropertyValue
    {
        /// <summary>
        /// Gets the collection this value is an item of; null when it is not an item.
        /// </summary>
        public SqlPropertyCollectionValue Collection { get; private set; }

        /// <summary>
        /// Gets the index of this value in its collection; null when it is not an item.
        /// </summary>
        public int? Index { get; private set; }

        /// <summary>
        /// Gets or sets the configuration version the value starts in; null for a value that is not versioned.
        /// </summary>
        public int? Version { get; set; }

        /// <summary>
        /// Gets or sets whether a user's value conflicts with a value closed meanwhile; null when not read from a user's draft.
        /// </summary>
        public bool? Conflicted { get; set; }

        /// <summary>
        /// Gets or sets whether a user's value comes from the auto-configuration; null when not read from a user's draft.
        /// </summary>
        public bool? FromAutoConfig { get; set; }

        /// <summary>
        /// Tells whether two values are of the same kind with the same content (the same hash).
        /// </summary>
        /// <param name="value">A value; may be null.</param>
        /// <param name="otherValue">The other value; may be null.</param>
        /// <returns>True when both are null, or are of the same kind with equal hashes.</returns>
        public static bool Compare(ISqlPropertyValue value, ISqlPropertyValue otherValue)
        {
            if (ReferenceEquals(value, otherValue))
            {
                return true;
            }

            if (value == null || otherValue == null || value.GetType() != otherValue.GetType())
            {
                return false;
            }

            return value.GetHash().AsSpan().SequenceEqual(otherValue.GetHash());
        }

        /// <summary>
        /// Makes this value the item of a collection at an index, or detaches it with null.
        /// </summary>
        /// <param name="collection">The collection; null to detach the value.</param>
        /// <param name="index">The index in the collection; null to detach the value.</param>
        public void AttachToCollection(SqlPropertyCollectionValue collection, int? index = null)
        {
            this.Collection = collection;
            this.Index = collection == null ? null : index;
        }

        /// <summary>
        /// Calls the visitor's overload for this kind of value.
        /// </summary>
        /// <typeparam name="TResult">The result type of the visitor.</typeparam>
        /// <param name="visitor">The visitor.</param>
        /// <returns>The visitor's result.</returns>
        public abstract TResult Accept<TResult>(ISqlPropertyValueVisitor<TResult> visitor);

        /// <summary>
        /// Computes the hash of the content of the value.
        /// </summary>
        /// <returns>The hash.</returns>
        public abstract byte[] GetHash();

        /// <summary>
        /// Computes the SHA-256 hash of bytes.
        /// </summary>
        /// <param name="data">The bytes to hash.</param>
        /// <returns>The 32 bytes of the hash.</returns>
        protected static byte[] ComputeHash(byte[] data)
        {
            ValidationHelper.IsNotNull(data, nameof(data));

            return SHA256.HashData(data);
        }
    }
}
