/*
 * Wraps a nested object row as a property value. Its hash depends only on the object's explicit
 * id.
 */
using System;

namespace FendaVia.Em2s.Data.Sql
{
    internal sealed class SqlPropertyInnerObjectValue : SqlPropertyValue
    {
        private readonly SqlObjectRow @object;

        public SqlPropertyInnerObjectValue(SqlObjectRow @object)
        {
            ValidationHelper.IsNotNull(@object, "object");

            this.@object = @object;
        }

        public SqlObjectRow Object
        {
            get
            {
                return this.@object;
            }
        }

        public override TResult Accept<TResult>(ISqlPropertyValueVisitor<TResult> visitor)
        {
            return visitor.Visit(this);
        }

        public override byte[] GetHash()
        {
            // Without an explicit id the hash input is empty, so every such inner object hashes
            // the same. With one, the 16 id bytes are used.
            return ComputeHash(this.Object?.HasExplicitId ?? false ? this.Object.Id.ToByteArray() : Array.Empty<byte>());
        }
    }
}
