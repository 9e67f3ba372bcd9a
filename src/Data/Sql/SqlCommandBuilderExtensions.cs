/*
 * Writes table sources and optional per-user columns for SELECT statements, depending on whether a
 * user is known. With a user id, object and property tables are read through the FilteredObject or
 * FilteredObjectProperty table function, called with the user's column value. Without one, the
 * plain table is written. The Conflicted and FromAutoConfig columns are read as columns when a
 * user id is given. Otherwise they are written as null literals under the same names, so the
 * result has the same columns either way.
 */
namespace FendaVia.Em2s.Data.Sql
{
    /// <summary>
    /// Represents the extension methods associated with SQL command building activities.
    /// </summary>
    internal static class SqlCommandBuilderExtensions
    {
        private const string FilteredObjectFunction = "FilteredObject";
        private const string FilteredObjectPropertyFunction = "FilteredObjectProperty";

        internal static void WriteScopedUserObjectTable(
            this SqlCommandBuilder commandBuilder,
            SqlColumnValue userIdColumn,
            string alias = null)
        {
            WriteScopedUserTable(
                commandBuilder,
                FilteredObjectFunction,
                SqlObjectTableDescription.Instance.Name,
                alias,
                userIdColumn);
        }

        internal static void WriteScopedUserObjectPropertyTable(
            this SqlCommandBuilder commandBuilder,
            SqlColumnValue userIdColumn,
            string alias = null)
        {
            WriteScopedUserTable(
                commandBuilder,
                FilteredObjectPropertyFunction,
                SqlPropertyTableDescription.Instance.Name,
                alias,
                userIdColumn);
        }

        /// <summary>
        /// There are three cases. No user id writes a null literal aliased to the column name. A
        /// user id without a table writes the bare column. A user id with a table writes the column
        /// qualified by that table.
        /// </summary>
        internal static void WriteConflictedColumn(this SqlCommandBuilder commandBuilder, string userId, string tableName = null)
        {
            if (string.IsNullOrEmpty(userId))
            {
                commandBuilder.Write("null AS " + SqlUserObjectTableDescription.Instance.ConflictedColumn);
            }
            else if (string.IsNullOrEmpty(tableName))
            {
                commandBuilder.WriteColumn(SqlUserObjectTableDescription.Instance.ConflictedColumn);
            }
            else
            {
                commandBuilder.WriteColumn(SqlUserObjectTableDescription.Instance.ConflictedColumn, tableName);
            }
        }

        /// <summary>
        /// Follows the same three cases as WriteConflictedColumn, for the FromAutoConfig column.
        /// </summary>
        internal static void WriteFromAutoConfigColumn(this SqlCommandBuilder commandBuilder, string userId, string tableName = null)
        {
            if (string.IsNullOrEmpty(userId))
            {
                commandBuilder.Write("null AS " + SqlUserObjectTableDescription.Instance.FromAutoConfigColumn);
            }
            else if (string.IsNullOrEmpty(tableName))
            {
                commandBuilder.WriteColumn(SqlUserObjectTableDescription.Instance.FromAutoConfigColumn);
            }
            else
            {
                commandBuilder.WriteColumn(SqlUserObjectTableDescription.Instance.FromAutoConfigColumn, tableName);
            }
        }

        private static void WriteScopedUserTable(
            this SqlCommandBuilder commandBuilder,
            string filteredFunction,
            string tableName,
            string alias,
            SqlColumnValue userIdColumn)
        {
            // A user column that is null, holds a null value, or whose value converts to an empty
            // string counts as no user, and the plain table is written.
            if (!string.IsNullOrEmpty(userIdColumn?.Value?.ToString()))
            {
                commandBuilder.WriteFunctionTable(
                    filteredFunction,
                    alias ?? tableName,
                    userIdColumn);
            }
            else if (string.IsNullOrEmpty(alias))
            {
                commandBuilder.WriteTable(tableName);
            }
            else
            {
                commandBuilder.WriteTable(tableName, alias);
            }
        }
    }
}
