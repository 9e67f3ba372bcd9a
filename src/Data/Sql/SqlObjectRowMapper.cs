/*
 * Turns the current row of a data reader into a SqlObjectRow. It reads the id and the type name,
 * resolves the type name to a CLR type and fails if that type cannot be found, then builds the row
 * with the id and root id. It copies the version, conflict flag, auto-config flag and first
 * version date only when those columns are not null. Columns are read by fixed ordinal, so the
 * query feeding the reader must return them in the order of the index constants.
 */
using System;
using System.Data.Common;

namespace FendaVia.Em2s.Data.Sql;

/// <summary>
///     Class in charge of map a <see cref="DbDataReader" /> into a <see cref="SqlObjectRow" />.
/// </summary>
internal static class SqlObjectRowMapper
{
    /// <summary>
    /// Column ordinals in the reader's result set; a query returning columns in another order makes
    /// the typed getters read wrong values or throw.
    /// </summary>
    private const int IdIndex = 0;
    private const int RootIdIndex = 1;
    private const int TypeNameIndex = 2;
    private const int StartConfigurationVersionIdIndex = 3;
    private const int EndConfigurationVersionIdIndex = 4;
    private const int ConflictedIndex = 5;
    private const int FromAutoConfigIndex = 6;
    private const int FirstVersionDateIndex = 7;

    /// <summary>
    ///     Map a <see cref="DbDataReader" /> into a <see cref="SqlObjectRow" />.
    /// </summary>
    /// <param name="reader">The reader to be mapped.</param>
    public static SqlObjectRow ToObject(DbDataReader reader)
    {
        ValidationHelper.IsNotNull(reader, nameof(reader));
        // HasRows only says the result has rows; the caller must still have advanced the reader
        // with Read before this call.
        ValidationHelper.IsTrue<InvalidOperationException>(reader.HasRows, nameof(reader.HasRows));

        var id = reader.GetGuid(IdIndex);
        var typeName = reader.GetString(TypeNameIndex);
        var type = ReflectionHelper.GetType(typeName, false);

        // A type name that no longer resolves yields null here, which becomes an exception naming
        // both the type name and the row id.
        if (type is null)
        {
            throw new InvalidOperationException(
                StringHelper.FormatCurrentCulture(SqlResources.TypeDoesNotExist, typeName, id));
        }

        var objectRow = new SqlObjectRow(type, id, reader.GetGuid(RootIdIndex));
        // Nullable columns leave the row's defaults in place when null, since the typed getters
        // cannot read a database null.
        if (!reader.IsDBNull(StartConfigurationVersionIdIndex))
        {
            objectRow.Version = reader.GetInt32(StartConfigurationVersionIdIndex);
        }

        if (!reader.IsDBNull(ConflictedIndex))
        {
            objectRow.Conflicted = reader.GetBoolean(ConflictedIndex);
        }

        if (!reader.IsDBNull(FromAutoConfigIndex))
        {
            objectRow.FromAutoConfig = reader.GetBoolean(FromAutoConfigIndex);
        }

        if (!reader.IsDBNull(FirstVersionDateIndex))
        {
            objectRow.FirstVersionDate = reader.GetDateTime(FirstVersionDateIndex);
        }

        return objectRow;
    }
}
