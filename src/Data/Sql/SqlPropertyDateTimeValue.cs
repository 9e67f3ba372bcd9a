/*
 * Holds a date-time-with-offset property value and hashes it by its clock-time ticks.
 */
using System;

namespace FendaVia.Em2s.Data.Sql
{
    internal sealed class SqlPropertyDateTimeValue : SqlPropertyValue
    {
        private readonly DateTimeOffset value;

        public SqlPropertyDateTimeValue(DateTimeOffset value)
        {
            this.value = value;
        }

        public DateTimeOffset Value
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
            // Ticks is the local clock time, so 10:00+01:00 and 10:00+02:00 hash alike, while the
            // same instant written with different offsets does not.
            return ComputeHash(BitConverter.GetBytes(Value.Ticks));
        }
    }
}
