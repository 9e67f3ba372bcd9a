/*
 * Builds and runs one fixed UPDATE on the user-object table that sets the Conflicted column to
 * false for a single object id and the context's user id. The statement text is written token by
 * token with SqlCommandBuilder, and its parameters are named after their columns. Create makes the
 * command once. Execute runs it inside a caller's transaction, and Dispose releases it.
 */
using System;
using System.Data.Common;
using System.Diagnostics.Contracts;

namespace FendaVia.Em2s.Data.Sql
{
    internal class SqlObjectUpdateConflictCommand : ISqlObjectRepositoryPersistanceCommand, IDisposable
    {
        private DbCommand command;

        private SqlObjectUpdateConflictCommand(DbCommand command)
        {
            ValidationHelper.IsNotNull(command, "command");

            this.command = command;
        }

        /// <summary>
        /// Precondition: objectId must pass IsValidId and provider and context must be non-null.
        /// The user id is read from context.User whether or not a user is defined.
        /// </summary>
        public static SqlObjectUpdateConflictCommand Create(DbProviderFactory provider, Guid objectId, ObjectRepositoryContext context)
        {
            ValidationHelper.IsNotNull(provider, "provider");
            ValidationHelper.IsValidId(objectId, "objectId");
            ValidationHelper.IsNotNull(context, "context");

            // Each parameter name is its column name with the first letter lowered.
            var objectIdParameter = StringHelper.ToLowerFirstLetter(SqlUserObjectTableDescription.Instance.IdColumn);
            var userIdParameter = StringHelper.ToLowerFirstLetter(SqlUserObjectTableDescription.Instance.UserIdColumn);
            var conflictedParameter = StringHelper.ToLowerFirstLetter(SqlUserObjectTableDescription.Instance.ConflictedColumn);

            var builder = new SqlCommandBuilder(provider);

            builder.WriteKeyword("UPDATE");
            builder.WriteLine();

            builder.Indent();
            builder.WriteTable(SqlUserObjectTableDescription.Instance.Name);
            builder.WriteLine();
            builder.Unindent();

            builder.WriteKeyword("SET");
            builder.WriteColumn(SqlUserObjectTableDescription.Instance.ConflictedColumn);
            builder.WriteKeyword("=");
            // The conflict flag is always written as false, so this command only ever clears it.
            builder.WriteParameter(conflictedParameter, System.Data.DbType.Boolean, false);
            builder.WriteLine();

            builder.WriteKeyword("WHERE");
            builder.WriteLine();

            // The WHERE matches on both the user and the object, so other users' rows for the same
            // object are untouched.
            builder.Indent();
            builder.WriteColumn(SqlUserObjectTableDescription.Instance.UserIdColumn);
            builder.WriteKeyword("=");
            builder.WriteParameter(userIdParameter, System.Data.DbType.String, context.User.UserId);
            builder.WriteKeyword("AND");
            builder.WriteLine();
            builder.WriteColumn(SqlUserObjectTableDescription.Instance.IdColumn);
            builder.WriteKeyword("=");
            builder.WriteParameter(objectIdParameter, System.Data.DbType.Guid, objectId);
            builder.Unindent();

            return new SqlObjectUpdateConflictCommand(builder.Build());
        }

        #region ISqlObjectRepositoryPersistanceCommand Members

        public void Dispose()
        {
            if (this.command != null)
            {
                this.command.Dispose();
                this.command = null;
            }
        }

        /// <summary>
        /// Requires a non-null transaction with an open connection, then runs the command on that
        /// connection under that transaction.
        /// </summary>
        public int Execute(DbTransaction transaction)
        {
            ValidationHelper.IsNotNull(transaction, "transaction");
            ValidationHelper.IsNotNull(transaction.Connection, "Connection");
            ContractReboot.Requires<ArgumentException>(transaction.Connection.State == System.Data.ConnectionState.Open, null);

            this.command.Connection = transaction.Connection;
            this.command.CommandTimeout = transaction.Connection.ConnectionTimeout;
            this.command.Transaction = transaction;
            this.command.ExecuteNonQuery();
            // Returns 1 whatever the number of rows the update affected.
            return 1;
        }

        #endregion ISqlObjectRepositoryPersistanceCommand Members
    }
}
