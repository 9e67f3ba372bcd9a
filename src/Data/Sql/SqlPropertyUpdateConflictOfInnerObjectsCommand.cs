using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics.Contracts;

namespace FendaVia.Em2s.Data.Sql
{
    /// <summary>
    /// Clears the conflict flag on the property values, in the current user's draft, of the inner
    /// objects of one root object (the objects whose root it is, itself excepted).
    /// </summary>
    internal sealed class SqlPropertyUpdateConflictOfInnerObjectsCommand : ISqlObjectRepositoryPersistanceCommand, IDisposable
    {
        private const string InnerObjectAlias = "InnerObject";

        private DbCommand command;

        private SqlPropertyUpdateConflictOfInnerObjectsCommand(DbCommand command)
        {
            ValidationHelper.IsNotNull(command, nameof(command));

            this.command = command;
        }

        /// <summary>
        /// Creates the command for the inner objects of a root object.
        /// </summary>
        /// <param name="provider">The provider whose command is built.</param>
        /// <param name="objectId">The root object.</param>
        /// <param name="context">The repository context, which gives the user.</param>
        /// <returns>The command.</returns>
        public static SqlPropertyUpdateConflictOfInnerObjectsCommand Create(DbProviderFactory provider, Guid objectId, ObjectRepositoryContext context)
        {
            ValidationHelper.IsNotNull(provider, nameof(provider));
            ValidationHelper.IsValidId(objectId, nameof(objectId));
            ValidationHelper.IsNotNull(context, nameof(context));

            // Parameter names are the column names with a lower-case first letter.
            var rootIdParameter = StringHelper.ToLowerFirstLetter(SqlObjectTableDescription.Instance.RootIdColumn);
            var userIdParameter = StringHelper.ToLowerFirstLetter(SqlUserObjectPropertyTableDescription.Instance.UserIdColumn);
            var conflictedParameter = StringHelper.ToLowerFirstLetter(SqlUserObjectPropertyTableDescription.Instance.ConflictedColumn);
            var userIdColumnValue = new SqlColumnValue(userIdParameter, DbType.String, context.User.UserId);

            var builder = new SqlCommandBuilder(provider);

            builder.WriteKeyword("UPDATE");
            builder.WriteLine();

            builder.Indent();
            builder.WriteTable(SqlUserObjectPropertyTableDescription.Instance.Name);
            builder.WriteLine();
            builder.Unindent();

            builder.WriteKeyword("SET");
            builder.WriteColumn(SqlUserObjectPropertyTableDescription.Instance.ConflictedColumn);
            builder.WriteOperator("=");
            builder.WriteParameter(conflictedParameter, DbType.Boolean, false);
            builder.WriteLine();

            builder.WriteKeyword("WHERE");
            builder.WriteLine();

            builder.Indent();
            builder.WriteColumn(SqlUserObjectPropertyTableDescription.Instance.UserIdColumn);
            builder.WriteOperator("=");
            builder.WriteParameter(userIdParameter, DbType.String, context.User.UserId);
            builder.WriteOperator("AND");
            builder.WriteLine();
            builder.WriteColumn(SqlUserObjectPropertyTableDescription.Instance.ObjectIdColumn);
            builder.WriteOperator("IN");
            builder.WriteOpenParenthesis();
            builder.WriteLine();

            // The inner objects as the user sees them: shared ones and those of the draft.
            builder.Indent();
            builder.WriteKeyword("SELECT");
            builder.WriteColumn(SqlObjectTableDescription.Instance.IdColumn, InnerObjectAlias);
            builder.WriteLine();
            builder.WriteKeyword("FROM");
            builder.WriteScopedUserObjectTable(userIdColumnValue, InnerObjectAlias);
            builder.WriteLine();
            builder.WriteKeyword("WHERE");
            builder.WriteColumn(SqlObjectTableDescription.Instance.RootIdColumn, InnerObjectAlias);
            builder.WriteOperator("=");
            builder.WriteParameter(rootIdParameter, DbType.Guid, objectId);
            builder.WriteOperator("AND");
            builder.WriteColumn(SqlObjectTableDescription.Instance.IdColumn, InnerObjectAlias);
            builder.WriteOperator("<>");
            builder.WriteColumn(SqlObjectTableDescription.Instance.RootIdColumn, InnerObjectAlias);
            builder.WriteLine();
            builder.Unindent();

            builder.WriteCloseParenthesis();
            builder.Unindent();

            return new SqlPropertyUpdateConflictOfInnerObjectsCommand(builder.Build());
        }

        /// <summary>
        /// Releases the command; a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (this.command != null)
            {
                this.command.Dispose();
                this.command = null;
            }
        }

        /// <summary>
        /// Runs the command in the transaction and returns 1, whether or not a row was cleared.
        /// </summary>
        /// <param name="transaction">The transaction to run in.</param>
        /// <returns>Always 1.</returns>
        public int Execute(DbTransaction transaction)
        {
            ValidationHelper.IsNotNull(transaction, nameof(transaction));
            ValidationHelper.IsNotNull(transaction.Connection, nameof(DbTransaction.Connection));
            ContractReboot.Requires<ArgumentException>(transaction.Connection.State == ConnectionState.Open, null);

            this.command.Connection = transaction.Connection;
            this.command.CommandTimeout = transaction.Connection.ConnectionTimeout;
            this.command.Transaction = transaction;
            this.command.ExecuteNonQuery();
            return 1;
        }
    }
}
