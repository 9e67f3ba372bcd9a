/*
 * Turns the raw rows of a property query back into a property and its value tree. Each row is read
 * by fixed column position: a common block of columns first, then up to three optional
 * referenced-entity columns whose positions depend on the ObjectCriteria passed to the
 * constructor. ToProperty starts from the first row, which must be a top-level value. ToValue then
 * picks the value kind by checking columns in priority order, and for collections it gathers the
 * element rows by collection id and recurses into each one. Inner-object values are resolved
 * through the objects dictionary the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;
using NetTopologySuite.Geometries;

namespace FendaVia.Em2s.Data.Sql
{
    internal class SqlPropertyRowMapper
    {
        #region Properties

        /// <summary>
        /// The positions form a chain, each one after the previous, so inserting a column means
        /// shifting every later constant. NameIndex is 0 and FromAutoConfigIndex ends at 18.
        /// </summary>
        public const int NameIndex = 0;
        private const int IndexIndex = NameIndex + 1;
        private const int StringValueIndex = IndexIndex + 1;
        private const int DecimalValueIndex = StringValueIndex + 1;
        private const int DateTimeValueIndex = DecimalValueIndex + 1;
        private const int GeometryValueIndex = DateTimeValueIndex + 1;
        private const int GuidValueIndex = GeometryValueIndex + 1;
        private const int BinaryValueIndex = GuidValueIndex + 1;
        private const int ObjectValueIndex = BinaryValueIndex + 1;
        private const int IsInnerObjectIndex = ObjectValueIndex + 1;
        private const int CollectionValueIndex = IsInnerObjectIndex + 1;
        public const int ObjectIdIndex = CollectionValueIndex + 1;
        private const int CollectionIdIndex = ObjectIdIndex + 1;
        private const int ReferencedOwnerIdIndex = CollectionIdIndex + 1;
        private const int ReferencedTypeNameIndex = ReferencedOwnerIdIndex + 1;
        private const int StartConfigurationVersionIdIndex = ReferencedTypeNameIndex + 1;
        private const int EndConfigurationVersionIdIndex = StartConfigurationVersionIdIndex + 1;
        private const int ConflictedIndex = EndConfigurationVersionIdIndex + 1;
        private const int FromAutoConfigIndex = ConflictedIndex + 1;

        /// <summary>
        /// Null when the criteria did not ask for that column; otherwise its position after the
        /// fixed block.
        /// </summary>
        private readonly int? referencedNameIndex;
        private readonly int? referencedMnemonicIndex;
        private readonly int? referencedDescriptionIndex;

        #endregion

        #region Constructors

        /// <summary>
        /// Optional columns are numbered in the order name, mnemonic, description, skipping the
        /// ones not requested. For example, with name and description requested but not mnemonic,
        /// name is at 19 and description at 20.
        /// </summary>
        public SqlPropertyRowMapper(ObjectCriteria criteria)
        {
            ValidationHelper.IsNotNull(criteria, nameof(criteria));

            int index = FromAutoConfigIndex;

            if (criteria.IncludeEntityReferencesName)
            {
                index = index + 1;
                referencedNameIndex = index;
            }
            if (criteria.IncludeEntityReferencesMnemonic)
            {
                index = index + 1;
                referencedMnemonicIndex = index;
            }
            if (criteria.IncludeEntityReferencesDescription)
            {
                index = index = index + 1;
                referencedDescriptionIndex = index;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The rows must be non-empty with no null items. They hold the top-level value row first
        /// and may also contain the element rows of any collections it refers to.
        /// </summary>
        public SqlPropertyRow ToProperty(SqlRowArray rows, IDictionary<Guid, SqlObjectRow> objects)
        {
            ValidationHelper.AllItemsAreNotNull(rows, nameof(rows));
            ContractReboot.Requires<ArgumentException>(rows.Count > 0, null);
            // A non-null index would mean the first row is a collection element rather than the
            // property's own value.
            ContractReboot.Requires<ArgumentException>(rows[0][IndexIndex] == null, null);

            return new((string)rows[0][NameIndex])
            {
                Value = ToValue(rows, rows[0], objects)
            };
        }

        /// <summary>
        /// Only the start configuration version is carried onto the value; the end version column
        /// is not read here.
        /// </summary>
        private static int? GetVersion(SqlRow row)
        {
            return row[StartConfigurationVersionIdIndex] == null
                ? null
                : (int)row[StartConfigurationVersionIdIndex];
        }

        /// <summary>
        /// Returns null when every value column of the row is null. Otherwise it returns the first
        /// kind found in this order: collection, string, decimal, object, guid, date-time, binary,
        /// geometry.
        /// </summary>
        private ISqlPropertyValue ToValue(SqlRowArray rows, SqlRow currentRow, IDictionary<Guid, SqlObjectRow> objects)
        {
            ISqlPropertyValue result;

            // We must check the value with a cascade of if case such as :
            // if value is null then value of next in priority is evaluated
            // else that value is returned.

            if (currentRow[CollectionValueIndex] != null)
            {
                // For a collection row, the string column carries the collection hash and the
                // decimal column carries the element count, so those columns are reused rather
                // than read as plain values.
                string hash = (string)currentRow[StringValueIndex];
                result = ToCollectionValue(rows, (Guid)currentRow[CollectionValueIndex], Convert.ToInt32(currentRow[DecimalValueIndex], CultureInfo.InvariantCulture), hash, objects);
            }
            else if (currentRow[StringValueIndex] != null)
            {
                result = new SqlPropertyStringValue((string)currentRow[StringValueIndex]);
            }
            else if (currentRow[DecimalValueIndex] != null)
            {
                // Dividing by one with 28 decimal places normalises the decimal's scale, so a
                // stored 2.500 comes back as 2.5.
                result = new SqlPropertyDecimalValue(Convert.ToDecimal(currentRow[DecimalValueIndex], CultureInfo.InvariantCulture) / 1.0000000000000000000000000000m);
            }
            else if (currentRow[ObjectValueIndex] != null)
            {
                // An inner object must already be in the objects dictionary under that id, or the
                // lookup throws. Any other object id is treated as a reference to another entity.
                result = (bool)currentRow[IsInnerObjectIndex]
                    ? new SqlPropertyInnerObjectValue(objects[(Guid)currentRow[ObjectValueIndex]])
                    : ToEntityReference(currentRow);
            }
            else if (currentRow[GuidValueIndex] != null)
            {
                result = new SqlPropertyGuidValue((Guid)currentRow[GuidValueIndex]);
            }
            else if (currentRow[DateTimeValueIndex] != null)
            {
                result = new SqlPropertyDateTimeValue((DateTimeOffset)currentRow[DateTimeValueIndex]);
            }
            else if (currentRow[BinaryValueIndex] != null)
            {
                result = new SqlPropertyBinaryValue((byte[])currentRow[BinaryValueIndex]);
            }
            else if (currentRow[GeometryValueIndex] != null)
            {
                result = new SqlPropertyGeometryValue((Geometry)currentRow[GeometryValueIndex]);
            }
            else
            {
                return null;
            }

            // Version, Conflicted and FromAutoConfig are set on every non-null value, including
            // collection elements. A null conflict or auto-config column leaves the value's
            // default untouched.
            result.Version = GetVersion(currentRow);

            if (currentRow[ConflictedIndex] != null)
            {
                result.Conflicted = (bool)currentRow[ConflictedIndex];
            }
            if (currentRow[FromAutoConfigIndex] != null)
            {
                result.FromAutoConfig = (bool)currentRow[FromAutoConfigIndex];
            }

            return result;
        }

        private SqlPropertyEntityReferenceValue ToEntityReference(SqlRow currentRow)
        {
            // The referenced owner id column may be null, hence the nullable cast.
            SqlPropertyEntityReferenceValue value =
                new((Guid)currentRow[ObjectValueIndex], (Guid?)currentRow[ReferencedOwnerIdIndex]);

            if (referencedNameIndex.HasValue)
            {
                value.Name = (string)currentRow[referencedNameIndex.Value];
            }
            if (referencedMnemonicIndex.HasValue)
            {
                value.Mnemonic = (string)currentRow[referencedMnemonicIndex.Value];
            }
            if (referencedDescriptionIndex.HasValue)
            {
                value.Description = (string)currentRow[referencedDescriptionIndex.Value];
            }

            return value;
        }

        /// <summary>
        /// Builds a list of exactly count entries and fills the gaps with null. For example, with
        /// count 3 and element rows at indexes 0 and 2, the result is [value0, null, value2].
        /// Element rows at or beyond count are ignored.
        /// </summary>
        private SqlPropertyCollectionValue ToCollectionValue(SqlRowArray rows, Guid collectionId, int count, string hash, IDictionary<Guid, SqlObjectRow> objects)
        {
            SqlPropertyCollectionValue value = new(collectionId, hash);
            // The element rows are sorted by index so that one forward pass with arrayIndex can
            // match them against the positions 0..count-1.
            SqlRow[] collectionRows = rows.Where(r => object.Equals(r[CollectionIdIndex], collectionId)).OrderBy(r => r[IndexIndex]).ToArray();
            int index = 0;
            int arrayIndex = 0;

            while (index < count)
            {
                if (arrayIndex < collectionRows.Length && (int)collectionRows[arrayIndex][IndexIndex] == index)
                {
                    // Recursing through ToValue lets an element itself be a collection, found
                    // again among the same rows by its own collection id.
                    value.Values.Add(ToValue(rows, collectionRows[arrayIndex], objects));
                    arrayIndex++;
                }
                else
                {
                    value.Values.Add(null);
                }

                index++;
            }

            return value;
        }

        #endregion
    }
}
