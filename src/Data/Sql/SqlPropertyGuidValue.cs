/*
 * Holds a Guid property value, shown in the Guid's standard text form and hashed from its bytes.
 */
using System;

namespace FendaVia.Em2s.Data.Sql
{
    internal sealed class SqlPropertyGuidValue : SqlPropertyValue
    {
        private readonly Guid value;

        public SqlPropertyGuidValue(Guid value)
        {
            this.value = value;
        }

        public Guid Value
        {
            get
            {
                return this.value;
            }
        }

        public override TResult Accept<TResult>(ISqlPropertyValueVisitor<TResult> visitor)
        {
            return visitor.Visit(this);
        }

        public override string ToString()
        {
            return this.Value.ToString();
        }

        public override byte[] GetHash()
        {
            // ToByteArray always yields 16 bytes, and those form the whole hash input.
            return ComputeHash(Value.ToByteArray());
        }
    }
}
