/*
 * Holds a decimal property value, shown in the current culture and hashed from its binary layout.
 */
using System;
using System.Globalization;
using System.Linq;

namespace FendaVia.Em2s.Data.Sql
{
    internal sealed class SqlPropertyDecimalValue : SqlPropertyValue
    {
        private readonly decimal value;

        public SqlPropertyDecimalValue(decimal value)
        {
            this.value = value;
        }

        public decimal Value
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
            // The current culture is used, so the same value prints differently per culture, for
            // example "1.5" or "1,5".
            return this.Value.ToString(CultureInfo.CurrentCulture);
        }

        public override byte[] GetHash()
        {
            // GetBits gives four ints, which become 16 bytes. The scale is included, so 1.0 and
            // 1.00 hash differently.
            return ComputeHash(decimal.GetBits(this.Value).SelectMany(BitConverter.GetBytes).ToArray());
        }
    }
}
