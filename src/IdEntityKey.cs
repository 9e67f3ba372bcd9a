using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Entity key with type and a guid as key
    /// </summary>
    internal sealed class IdEntityKey : IEntityKey
    {
        private readonly Guid id;
        private int? hashCode;

        /// <summary>
        /// Default constructor .
        /// </summary>
        /// <param name="id">Entity id.</param>
        public IdEntityKey(Guid id)
        {
            // An id that fails validation cannot form a key.
            ValidationHelper.IsValidId(id, nameof(id));
            this.id = id;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            // Only the id is compared, so keys from different entity types with the same guid are
            // equal.
            if (obj is IdEntityKey entityKey && entityKey.id == id)
            {
                return true;
            }
            return false;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // The hash is computed on first use and kept, which is valid because the id is
            // readonly.
            hashCode ??= id.GetHashCode();
            return hashCode.Value;
        }
    }
}
