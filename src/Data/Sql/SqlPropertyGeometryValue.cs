/*
 * Holds a NetTopologySuite geometry as a property value and hashes its well-known binary form.
 */
using System.Numerics;
using NetTopologySuite.Geometries;
using System;

namespace FendaVia.Em2s.Data.Sql
{
    internal sealed class SqlPropertyGeometryValue : SqlPropertyValue
    {
        private readonly Geometry value;

        /// <summary>
        /// A null geometry is rejected. The instance is stored as given.
        /// </summary>
        public SqlPropertyGeometryValue(Geometry value)
        {
            ValidationHelper.IsNotNull(value, "value");

            this.value = value;
        }

        public Geometry Value
        {
            get
            {
                return this.value;
            }
        }

        #region SqlPropertyValue Members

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
            // AsBinary gives the geometry's well-known binary bytes, so geometries with the same
            // binary encoding hash alike.
            return ComputeHash(this.Value?.AsBinary() ?? Array.Empty<byte>());
        }

        #endregion SqlPropertyValue Members
    }
}
