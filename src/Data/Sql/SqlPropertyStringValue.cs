/*
 * Holds a non-null string property value. It dispatches to the visitor's string overload, prints
 * as the raw text and hashes the text as UTF-8 bytes through the base ComputeHash.
 */
using System;
using System.Text;
namespace FendaVia.Em2s.Data.Sql
{
    internal sealed class SqlPropertyStringValue : SqlPropertyValue
    {
        #region Constructors

        public SqlPropertyStringValue(string value)
        {
            ValidationHelper.IsNotNull(value, nameof(value));

            this.value = value;
        }

        #endregion

        #region Properties

        public string Value
        {
            get { return value; }
        }
        private readonly string value;
        #endregion

        #region Methods

        public override TResult Accept<TResult>(ISqlPropertyValueVisitor<TResult> visitor)
        {
            return visitor.Visit(this);
        }

        public override string ToString()
        {
            return Value;
        }

        /// <summary>
        /// The hash covers the UTF-8 encoding of the text, so strings that are equal by ordinal
        /// comparison give the same hash.
        /// </summary>
        public override byte[] GetHash()
        {
            if (Value == null)
            {
                return Array.Empty<byte>();
            }

            return ComputeHash(Encoding.UTF8.GetBytes(Value));
        }

        #endregion
    }
}
