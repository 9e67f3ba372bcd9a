using System;
using System.Data.Common;
using System.Diagnostics.Contracts;

using NetTopologySuite.IO;

namespace FendaVia.Em2s.Data.Sql
{
    // NOTE: Uses NetTopologySuite to convert SQL geometries to NetTopologySuite.Geometries.Geometry objects

    /// <summary>
    /// A row of SQL fields.
    /// </summary>
    /// <remarks>
    ///    Instances of this class are reused during query execution so that there's no need 
    ///    for garbage collector to clean fields every time whole row is refreshed.
    /// </remarks>
    internal sealed class SqlRow
    {
        /// <summary>
        /// One reader is shared by every row and every call, so reads on it must not depend on
        /// per-row state.
        /// </summary>
        private static readonly SqlServerBytesReader geometryReader = new SqlServerBytesReader();
        private readonly object[] fields;

        /// <summary>
        /// Initializes new instance of the <see cref="SqlRow"/>.
        /// </summary>
        /// <param name="fieldCount">Number of fields in a row.</param>
        public SqlRow(int fieldCount)
        {
            ValidationHelper.IsGreaterThan(fieldCount, 0);

            this.fields = new object[fieldCount];
        }

        /// <summary>
        /// Gets a number of fields in a row.
        /// </summary>
        public int FieldCount
        {
            get { return this.fields.Length; }
        }

        /// <summary>
        /// Gets a field's value at specified index.
        /// </summary>
        /// <param name="index">Field index.</param>
        /// <returns>The value of the field.</returns>
        public object this[int index]
        {
            get
            {
                // Valid indexes run from 0 to FieldCount - 1; anything outside fails validation
                // before the array is touched.
                ValidationHelper.IsBetween(index, 0, this.FieldCount - 1);
                return this.fields[index];
            }
        }

        /// <summary>
        /// Fills fields with values from a database reader.
        /// </summary>
        /// <param name="reader">The data reader.</param>
        /// <exception cref="ArgumentException"><paramref name="reader"/> doesn't contain as many fields as were expected.</exception>
        public void Fill(DbDataReader reader)
        {
            ValidationHelper.IsNotNull(reader, nameof(reader));
            // The reader must return exactly as many columns as this row was sized for, otherwise
            // the fill would skip or overrun fields.
            ContractReboot.Requires<ArgumentException>(reader.FieldCount == FieldCount);

            for (var i = 0; i < fields.Length; i++)
            {
                // A database NULL becomes a null reference, so callers test for null rather than
                // DBNull.
                if (reader.IsDBNull(i))
                {
                    this.fields[i] = null;
                }
                else if (reader.GetDataTypeName(i).EndsWith("sys.geometry", StringComparison.Ordinal))
                {
                    // NOTE: Here we actually read geometries from the SQL Server specific binary format.
                    using (var stream = reader.GetStream(i))
                    {
                        // Geometry columns are decoded from the SQL Server binary format into
                        // NetTopologySuite geometries, and the stream is disposed straight after.
                        this.fields[i] = geometryReader.Read(stream);
                    }
                }
                else
                {
                    // Every other type is stored as the provider returns it, with no conversion.
                    this.fields[i] = reader.GetValue(i);
                }
            }
        }
    }
}
