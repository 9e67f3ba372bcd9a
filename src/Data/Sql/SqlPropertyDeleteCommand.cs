/*
 * Builds and runs the SQL command that removes one property value. With a defined user, a
 * conditional batch works on the user-object-property table. If that user has no row for the value
 * yet, the row is copied from the property table with its end version set to the current
 * configuration version. Otherwise the user's row is deleted. Without a user, the matching row is
 * deleted from the property table directly. GetWhereValues supplies the key columns for every
 * path. The command is built once in Create, bound to a transaction in Execute and disposed with
 * the instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.Contracts;
using System.Linq;

namespace FendaVia.Em2s.Data.Sql
{
    internal sealed class SqlPropertyDeleteCommand : ISqlObjectRepositoryPersistanceCommand, IDisposable
    {
        private DbCommand command;

        private SqlPropertyDeleteCommand(DbCommand command)
        {
            ValidationHelper.IsNotNull(command, "command");

            this.command = command;
        }

        /// <summary>
        /// Requires provider, property, value and context. value.Index and value.Version decide
        /// which key columns are matched.
        /// </summary>
        public static SqlPropertyDeleteCommand Create(DbProviderFactory provider, SqlPropertyRow property, ISqlPropertyValue value, ObjectRepositoryContext context)
        {
            ValidationHelper.IsNotNull(provider, "provider");
            ValidationHelper.IsNotNull(property, "property");
            ValidationHelper.IsNotNull(value, "value");
            ValidationHelper.IsNotNull(context, "context");

            // With a user, the shared property table is not touched, and the deletion is recorded
            // only in that user's table.
            if (context.User.IsDefined)
            {
                var builder = new SqlCommandBuilder(provider);

                WriteDeleteFromOrInsertIntoUserObjectProperty(builder, provider, property, value, context);

                return new SqlPropertyDeleteCommand(builder.Build());
            }

            // Generate the delete command.
            var deleteBuilder = new SqlDeleteCommandBuilder(SqlPropertyTableDescription.Instance.Name);

            // The type filter below restricts the delete to property rows, besides the key
            // columns.
            deleteBuilder.Where.AddRange(GetWhereValues(property, value, SqlPropertyTableDescription.Instance));
            deleteBuilder.Where.Add(new SqlColumnValue(SqlPropertyTableDescription.Instance.TypeColumn, DbType.Byte, (byte)0)); // 0 = Property

            return new SqlPropertyDeleteCommand(deleteBuilder.Build(provider));
        }

        #region ISqlObjectRepositoryPersistanceCommand Members

        /// <summary>
        /// Runs the prebuilt command under the caller's open transaction and returns the affected
        /// row count.
        /// </summary>
        public int Execute(DbTransaction transaction)
        {
            ValidationHelper.IsNotNull(transaction, "transaction");
            ValidationHelper.IsNotNull(transaction.Connection, "Connection");
            ContractReboot.Requires<ArgumentException>(transaction.Connection.State == ConnectionState.Open, null);

            command.Connection = transaction.Connection;
            // The command timeout is taken from the connection's timeout.
            command.CommandTimeout = transaction.Connection.ConnectionTimeout;
            command.Transaction = transaction;
            return command.ExecuteNonQuery();
        }

        #endregion ISqlObjectRepositoryPersistanceCommand Members

        #region IDisposable Members

        /// <summary>
        /// Clears the field after disposing, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (command != null)
            {
                command.Dispose();
                command = null;
            }
        }

        #endregion IDisposable Members

        /// <summary>
        /// The existence test and the delete branch share whereValues: the property keys for the
        /// user-object-property table plus the user id. The insert branch instead locates its
        /// source row with the keys for the property table.
        /// </summary>
        private static void WriteDeleteFromOrInsertIntoUserObjectProperty(SqlCommandBuilder builder, DbProviderFactory provider, SqlPropertyRow property, ISqlPropertyValue value, ObjectRepositoryContext context)
        {
            // The user id is appended last, so the match is limited to this user's rows.
            var whereValues = GetWhereValues(property, value, SqlUserObjectPropertyTableDescription.Instance)
                .Concat(new SqlColumnValue(SqlUserObjectPropertyTableDescription.Instance.UserIdColumn, DbType.String, context.User.UserId).AsEnumerable())
                .ToArray();

            SqlCommandBuilderHelper.GenerateIfNotExists(builder, SqlUserObjectPropertyTableDescription.Instance.Name, whereValues);
            builder.WriteLine();
            builder.WriteKeyword("BEGIN");
            builder.WriteLine();
            builder.Indent();

            // Copies the property row into the user table. It sets user id, conflict false and the
            // auto-configuration flag, and stamps the end configuration version with the context's
            // current ConfigurationVersionId.
            SqlCommandBuilderHelper.GenerateInsertInto(builder,
                SqlPropertyTableDescription.Instance.Name,
                SqlUserObjectPropertyTableDescription.Instance.Name,
                SqlUserObjectPropertyTableDescription.Instance.Columns,
                null,
                new Dictionary<string, SqlColumnValue>
                {
                    [SqlUserObjectTableDescription.Instance.UserIdColumn] = new SqlColumnValue(SqlUserObjectTableDescription.Instance.UserIdColumn, DbType.String, context.User.UserId),
                    [SqlObjectTableDescription.Instance.EndConfigurationVersionIdColumn] = new SqlColumnValue(SqlObjectTableDescription.Instance.EndConfigurationVersionIdColumn, DbType.Int32, context.ConfigurationVersionId),
                    [SqlUserObjectTableDescription.Instance.ConflictedColumn] = new SqlColumnValue(SqlUserObjectTableDescription.Instance.ConflictedColumn, DbType.Boolean, false),
                    [SqlUserObjectTableDescription.Instance.FromAutoConfigColumn] = new SqlColumnValue(SqlUserObjectTableDescription.Instance.FromAutoConfigColumn, DbType.Boolean, context.FromAutoConfiguration)
                },
                GetWhereValues(property, value, SqlPropertyTableDescription.Instance).ToArray());

            builder.WriteLine();
            builder.Unindent();
            builder.WriteKeyword("END");
            builder.WriteLine();
            builder.Unindent();
            builder.WriteKeyword("ELSE");
            builder.WriteLine();
            builder.Unindent();
            builder.WriteKeyword("BEGIN");
            builder.WriteLine();
            builder.Indent();

            // The ELSE branch: the user already has a row for this value, and that row is deleted.
            var deleteUserObjectPropertyBuilder = new SqlDeleteCommandBuilder(SqlUserObjectPropertyTableDescription.Instance.Name);

            deleteUserObjectPropertyBuilder.Where.AddRange(whereValues);

            // The temporary delete command is disposed once written into the batch.
            using (var deleteUserObjectPropertyCommand = deleteUserObjectPropertyBuilder.Build(provider))
            {
                builder.WriteCommand(deleteUserObjectPropertyCommand);
                builder.Unindent();
                builder.WriteKeyword("END");
            }
        }

        /// <summary>
        /// Yields the key columns for one value against the given table layout. An indexed value
        /// yields six: object id, name, collection id, index, start and end version. A non-indexed
        /// one yields five, with index null and no collection id. The end version is always matched
        /// against null, so only rows without an end version match.
        /// </summary>
        private static IEnumerable<SqlColumnValue> GetWhereValues(SqlPropertyRow property, ISqlPropertyValue value, SqlPropertyTableDescription tableDescription)
        {
            yield return new SqlColumnValue(tableDescription.ObjectIdColumn, DbType.Guid, property.Object.Id);
            yield return new SqlColumnValue(tableDescription.NameColumn, DbType.String, property.Name);

            if (value.Index.HasValue)
            {
                // value.Collection must be set whenever Index has a value, since its Id is read
                // here.
                yield return new SqlColumnValue(tableDescription.CollectionIdColumn, DbType.Guid, value.Collection.Id);
                yield return new SqlColumnValue(tableDescription.IndexColumn, DbType.Int32, value.Index);
            }
            else
            {
                yield return new SqlColumnValue(tableDescription.IndexColumn, DbType.Int32, null);
            }

            if (value.Version.HasValue)
            {
                // A versioned value matches on its start version.
                yield return new SqlColumnValue(tableDescription.StartConfigurationVersionIdColumn, DbType.Int32, value.Version.Value);
                yield return new SqlColumnValue(tableDescription.EndConfigurationVersionIdColumn, DbType.Int32, null);
            }
            else
            {
                // When no version, then it is an information of type normal property.
                yield return new SqlColumnValue(tableDescription.StartConfigurationVersionIdColumn, DbType.Int32, null);
                yield return new SqlColumnValue(tableDescription.EndConfigurationVersionIdColumn, DbType.Int32, null);
            }
        }
    }
}
