/*
 * Holds a reference to another entity by id, with an owner id, an owner path and descriptive text
 * fields. Only the referenced id affects ToString and GetHash.
 */
using System;
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.Data.Sql
{
    internal sealed class SqlPropertyEntityReferenceValue : SqlPropertyValue
    {
        private readonly Guid id;

        private readonly Guid ownerId;

        private readonly Collection<string> ownerPath;

        /// <summary>
        /// Both ids must pass IsValidId. A null ownerId means the entity owns itself, so OwnerId
        /// falls back to id.
        /// </summary>
        public SqlPropertyEntityReferenceValue(Guid id, Guid? ownerId)
        {
            ValidationHelper.IsValidId(id, "id");
            ValidationHelper.IsValidId(ownerId, "ownerId");

            this.id = id;

            if (ownerId == null)
            {
                this.ownerId = id;
            }
            else
            {
                this.ownerId = ownerId.Value;
            }

            // Starts empty, and callers fill it through the getter.
            this.ownerPath = new Collection<string>();
        }

        public Guid Id
        {
            get
            {
                return this.id;
            }
        }

        public Guid OwnerId
        {
            get
            {
                return this.ownerId;
            }
        }

        public Collection<string> OwnerPath
        {
            get
            {
                return this.ownerPath;
            }
        }

        public string ParentName { get; set; }

        public string Name { get; set; }

        public string Mnemonic { get; set; }

        public string Description { get; set; }

        #region SqlPropertyValue Members

        public override TResult Accept<TResult>(ISqlPropertyValueVisitor<TResult> visitor)
        {
            return visitor.Visit(this);
        }

        public override string ToString()
        {
            return id.ToString();
        }

        public override byte[] GetHash()
        {
            // Hashes only the 16 bytes of Id. Owner, path and text fields do not change the hash.
            return ComputeHash(this.Id.ToByteArray());
        }

        #endregion SqlPropertyValue Members
    }
}
