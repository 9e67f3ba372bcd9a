/*
 * Builds and runs one SQL command that changes an object row, either its stored type name or its
 * end configuration version. With a defined user in the context, the change goes into the user's
 * own row in the user-object table, inserting that row from the objects table if it is missing.
 * Without a user, the objects table is updated in place by id. The command is built once in a
 * static factory and then bound to a transaction in Execute. The instance owns that command and
 * disposes it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.Contracts;
using System.Linq;

namespace FendaVia.Em2s.Data.Sql
{
    internal sealed class SqlObjectUpdateCommand : ISqlObjectRepositoryPersistanceCommand, IDisposable
    {
        /// <summary>
        /// Owned by this instance: set once by the constructor, disposed and cleared by Dispose.
        /// </summary>
        private DbCommand command;

        /// <summary>
        /// Only the static factories call this, each passing the fully built command.
        /// </summary>
        private SqlObjectUpdateCommand(DbCommand command)
        {
            ValidationHelper.IsNotNull(command, "command");

            this.command = command;
        }

        #region Create methods

        /// <summary>
        /// Stores the short type name of the object's Type, keyed by the object id.
        /// </summary>
        public static SqlObjectUpdateCommand Create(DbProviderFactory provider, SqlObjectRow @object, ObjectRepositoryContext context)
        {
            ValidationHelper.IsNotNull(provider, "provider");
            ValidationHelper.IsNotNull(@object, "object");
            ValidationHelper.IsNotNull(context, "context");

            // With a user, the statement is a per-user insert-or-update on the user-object table,
            // and the objects table itself is left as it is.
            if (context.User.IsDefined)
            {
                var builder = new SqlCommandBuilder(provider);

                // The dictionary key is the real column to change. WriteInsertOrUpdateUserObject
                // adds the same entry to both the insert and the update branch.
                WriteInsertOrUpdateUserObject(builder, provider, @object.Id, context,
                    new Dictionary<string, SqlColumnValue>
                    {
                        [SqlObjectTableDescription.Instance.TypeNameColumn] = new SqlColumnValue(SqlObjectTableDescription.Instance.TypeNameColumn, DbType.String, ReflectionHelper.GetShortTypeName(@object.Type))
                    });

                return new SqlObjectUpdateCommand(builder.Build());
            }

            // Without a user: a plain UPDATE of the objects table that sets only the type name
            // column on the row whose id matches.
            return new SqlObjectUpdateCommand(new SqlUpdateCommandBuilder(SqlObjectTableDescription.Instance.Name)
            {
                Values =
                {
                    new SqlColumnValue(SqlObjectTableDescription.Instance.TypeNameColumn, DbType.String, ReflectionHelper.GetShortTypeName(@object.Type))
                },
                Where =
                {
                    // Matches - objt.id = id
                    new SqlColumnValue(SqlObjectTableDescription.Instance.IdColumn, DbType.Guid, @object.Id)
                }
            }.Build(provider));
        }

        /// <summary>
        /// Closes an object's validity by writing the context's previous configuration version into
        /// its end configuration version column. For example, a previous version of 7 stores 7 as
        /// the end version.
        /// </summary>
        public static SqlObjectUpdateCommand CreateForCloseVersion(DbProviderFactory provider, SqlObjectRow @object, ObjectRepositoryContext context)
        {
            ValidationHelper.IsNotNull(provider, "provider");
            ValidationHelper.IsNotNull(@object, "object");
            ValidationHelper.IsNotNull(context, "context");
            // The previous configuration version must be set and greater than zero before anything
            // is built.
            ValidationHelper.IsGreaterThan<int>(context.PreviousConfigurationVersionId.Value, 0);

            if (context.User.IsDefined)
            {
                var builder = new SqlCommandBuilder(provider);
                WriteInsertOrUpdateUserObject(builder, provider, @object.Id, context,
                    new Dictionary<string, SqlColumnValue>
                    {
                        [SqlObjectTableDescription.Instance.EndConfigurationVersionIdColumn] = new SqlColumnValue(SqlObjectTableDescription.Instance.EndConfigurationVersionIdColumn, DbType.Int32, context.PreviousConfigurationVersionId.Value)
                    });

                return new SqlObjectUpdateCommand(builder.Build());
            }

            // Same shape as the no-user path of Create, but the only column set is the end
            // configuration version.
            return new SqlObjectUpdateCommand(new SqlUpdateCommandBuilder(SqlObjectTableDescription.Instance.Name)
            {
                Values =
                {
                    new SqlColumnValue(SqlObjectTableDescription.Instance.EndConfigurationVersionIdColumn, DbType.Int32, context.PreviousConfigurationVersionId.Value)
                },
                Where =
                {
                    // Matches - objt.id = id
                    new SqlColumnValue(SqlObjectTableDescription.Instance.IdColumn, DbType.Guid, @object.Id)
                }
            }.Build(provider));
        }

        /// <summary>
        /// Writes a conditional batch into builder: when no user-object row exists for this object
        /// and user, one is inserted from the objects table; otherwise the existing row is updated.
        /// Both branches write the columns in updateParameters and reset Conflicted and
        /// FromAutoConfig.
        /// </summary>
        private static void WriteInsertOrUpdateUserObject(SqlCommandBuilder builder, DbProviderFactory provider, Guid id, ObjectRepositoryContext context, Dictionary<string, SqlColumnValue> updateParameters)
        {
            // These two values identify the user's row. They serve as the existence test here and
            // as the WHERE of the update branch below.
            var objectIdParameter = new SqlColumnValue(SqlObjectTableDescription.Instance.IdColumn, DbType.Guid, id);
            var userIdParameter = new SqlColumnValue(SqlUserObjectTableDescription.Instance.UserIdColumn, DbType.String, context.User.UserId);
            // Opens the existence test on the user-object table. The BEGIN/END blocks written
            // after it are the insert branch and then the ELSE update branch.
            SqlCommandBuilderHelper.GenerateIfNotExists(builder, SqlUserObjectTableDescription.Instance.Name, new[]
            {
                objectIdParameter,
                userIdParameter,
            });
            builder.WriteKeyword("BEGIN");
            builder.WriteLine();
            builder.Indent();

            // Keys are the real column names. Each value is renamed with a "new" prefix, so its
            // parameter name differs from the one the update branch generates for the same column
            // in this single command text.
            var insertParameters = new Dictionary<string, SqlColumnValue>
            {
                [SqlUserObjectTableDescription.Instance.UserIdColumn] = new SqlColumnValue(SqlUserObjectTableDescription.Instance.UserIdColumn, DbType.String, context.User.UserId),
                [SqlUserObjectTableDescription.Instance.ConflictedColumn] = new SqlColumnValue("new" + SqlUserObjectTableDescription.Instance.ConflictedColumn, DbType.Boolean, false),
                [SqlUserObjectTableDescription.Instance.FromAutoConfigColumn] = new SqlColumnValue("new" + SqlUserObjectTableDescription.Instance.FromAutoConfigColumn, DbType.Boolean, context.FromAutoConfiguration)
            };

            // Adds the caller's columns with the same "new" renaming. A key already in the
            // dictionary would clash here.
            insertParameters.AddRange(updateParameters.Select(kv => new KeyValuePair<string, SqlColumnValue>(kv.Key, new SqlColumnValue("new" + kv.Value.Name, kv.Value.Type, kv.Value.Value))));

            // Copies the object's row from the objects table into the user-object table over the
            // user-object columns. The given parameters supply the values for their columns, and
            // the object id selects the source row.
            SqlCommandBuilderHelper.GenerateInsertInto(builder,
                SqlObjectTableDescription.Instance.Name,
                SqlUserObjectTableDescription.Instance.Name,
                SqlUserObjectTableDescription.Instance.Columns,
                lookUps: null,
                valueParameters: insertParameters,
                objectIdParameter);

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

            // The update branch is built as a separate command and its contents are written into
            // the batch.
            var updateUserBuilder = new SqlUpdateCommandBuilder(SqlUserObjectTableDescription.Instance.Name);

            foreach (var value in updateParameters.Values)
                updateUserBuilder.Values.Add(value);

            // An update always clears the conflict flag and records whether the change came from
            // auto configuration, just as the insert does.
            updateUserBuilder.Values.Add(new SqlColumnValue(SqlUserObjectTableDescription.Instance.ConflictedColumn, DbType.Boolean, false));
            updateUserBuilder.Values.Add(new SqlColumnValue(SqlUserObjectTableDescription.Instance.FromAutoConfigColumn, DbType.Boolean, context.FromAutoConfiguration));
            updateUserBuilder.Where.AddRange(objectIdParameter, userIdParameter);

            // The temporary command is disposed once its contents have been written into the
            // batch.
            using (var updateUserCommand = updateUserBuilder.Build(provider))
            {
                builder.WriteCommand(updateUserCommand);
                builder.Unindent();
                builder.WriteKeyword("END");
            }
        }

        #endregion Create methods

        #region ISqlObjectRepositoryPersistanceCommand Members

        /// <summary>
        /// Binds the prebuilt command to the transaction's open connection and runs it. It returns
        /// the affected row count reported by ExecuteNonQuery.
        /// </summary>
        public int Execute(DbTransaction transaction)
        {
            ValidationHelper.IsNotNull(transaction, "transaction");
            ValidationHelper.IsNotNull(transaction.Connection, "Connection");
            ContractReboot.Requires<ArgumentException>(transaction.Connection.State == ConnectionState.Open, null);

            command.Connection = transaction.Connection;
            // The command timeout is taken from the connection's timeout, not the provider
            // default.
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
    }
}
