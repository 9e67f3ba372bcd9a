/*
 * Holds a binary property value as a byte array for the visitor-based SQL layer, hashing its raw
 * bytes.
 */
using System;

namespace FendaVia.Em2s.Data.Sql
{
    internal sealed class SqlPropertyBinaryValue : SqlPropertyValue
    {
        private readonly byte[] value;

        /// <summary>
        /// A null array is rejected. The array is stored as given, not copied.
        /// </summary>
        public SqlPropertyBinaryValue(byte[] value)
        {
            ValidationHelper.IsNotNull(value, "value");

            this.value = value;
        }

        public byte[] Value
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

        /// <summary>
        /// The hash input is exactly the stored bytes.
        /// </summary>
        public override byte[] GetHash()
        {
            return ComputeHash(this.Value ?? Array.Empty<byte>());
        }
    }
}
