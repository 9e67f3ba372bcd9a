/*
 * Produces one database command that removes a stored object: a plain delete on the object table
 * or, when the context names a user, a conditional script on the user-object table. Create picks
 * the form and builds the DbCommand once. Execute then binds that command to the caller's open
 * transaction and runs it, and Dispose releases it. The instance owns its command, so it must be
 * executed before it is disposed.
 */
namespace FendaVia.Em2s.Data.Sql;

using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics.Contracts;

internal sealed class SqlObjectDeleteCommand : ISqlObjectRepositoryPersistanceCommand, IDisposable
{
    /// <summary>
    /// Owned command built by Create and set to null by Dispose, so Execute has to run before
    /// Dispose.
    /// </summary>
    private DbCommand command;

    private SqlObjectDeleteCommand(DbCommand command)
    {
        ValidationHelper.IsNotNull(command, "command");

        this.command = command;
    }

    public static SqlObjectDeleteCommand Create(DbProviderFactory provider, SqlObjectRow @object, ObjectRepositoryContext context)
    {
        ValidationHelper.IsNotNull(provider, "provider");
        ValidationHelper.IsNotNull(@object, "object");
        ValidationHelper.IsNotNull(context, "context");

        // With a user in the context, the object table row is left alone and only the user-object
        // table is touched. Without a user, the row in the object table itself is removed.
        if (context.User.IsDefined == true)
        {
            // Logical deletion, but physical deletion if user until released new version
            SqlCommandBuilder builder = new SqlCommandBuilder(provider);

            // The whole IF/ELSE script is written into one builder, so it is sent to the database
            // as a single command.
            WriteDeleteFromOrInsertIntoUserObject(builder, provider, @object.Id, context);

            return new SqlObjectDeleteCommand(builder.Build());
        }
        else
        {
            // Deletes the object table row whose id column equals the object id; no other
            // condition is added.
            return new SqlObjectDeleteCommand(
                new SqlDeleteCommandBuilder(SqlObjectTableDescription.Instance.Name)
                {
                    Where =
                    {
                        new SqlColumnValue(SqlObjectTableDescription.Instance.IdColumn, DbType.Guid, @object.Id),
                    },
                }.Build(provider));
        }
    }

    public int Execute(DbTransaction transaction)
    {
        ValidationHelper.IsNotNull(transaction, "transaction");
        ValidationHelper.IsNotNull(transaction.Connection, nameof(DbTransaction.Connection));
        ContractReboot.Requires<ArgumentException>(transaction.Connection.State == ConnectionState.Open, null);

        // The command is built without a connection, so here it is attached to the transaction's
        // connection and enlisted in that transaction. Its timeout reuses the connection timeout
        // value.
        this.command.Connection = transaction.Connection;
        this.command.CommandTimeout = transaction.Connection.ConnectionTimeout;
        this.command.Transaction = transaction;

        // Returns the provider's count of affected rows.
        return this.command.ExecuteNonQuery();
    }

    public void Dispose()
    {
        // The null check makes a second Dispose call do nothing.
        if (this.command != null)
        {
            this.command.Dispose();
            this.command = null;
        }
    }

    /// <summary>
    /// Writes delete from if already exists or insert into.
    /// </summary>
    /// <param name="builder">Builder.</param>
    /// <param name="provider">Provider.</param>
    /// <param name="objectId">The object id.</param>
    /// <param name="context">The context.</param>
    private static void WriteDeleteFromOrInsertIntoUserObject(SqlCommandBuilder builder, DbProviderFactory provider, Guid objectId, ObjectRepositoryContext context)
    {
        // Both column values are reused in the existence test, the insert and the delete, so all
        // three parts match on the same object id and user id pair.
        var objectIdColumn = new SqlColumnValue(SqlObjectTableDescription.Instance.IdColumn, DbType.Guid, objectId);
        var userIdColumn = new SqlColumnValue(SqlUserObjectTableDescription.Instance.UserIdColumn, DbType.String, context.User.UserId);

        // When no user-object row exists yet for this pair, the block below inserts one for the
        // user, keyed on the object id. It sets the end configuration version to the context's
        // previous version, conflicted to false and the auto-configuration flag from the context.
        SqlCommandBuilderHelper.GenerateIfNotExists(builder, SqlUserObjectTableDescription.Instance.Name, objectIdColumn, userIdColumn);
        builder.WriteKeyword("BEGIN");
        builder.WriteLine();
        builder.Indent();

        SqlCommandBuilderHelper.GenerateInsertInto(
            builder,
            SqlObjectTableDescription.Instance.Name,
            SqlUserObjectTableDescription.Instance.Name,
            SqlUserObjectTableDescription.Instance.Columns,
            null,
            new()
            {
                [SqlUserObjectTableDescription.Instance.UserIdColumn] = userIdColumn,
                [SqlUserObjectTableDescription.Instance.EndConfigurationVersionIdColumn] = new SqlColumnValue(SqlUserObjectTableDescription.Instance.EndConfigurationVersionIdColumn, DbType.Int32, context.PreviousConfigurationVersionId),
                [SqlUserObjectTableDescription.Instance.ConflictedColumn] = new SqlColumnValue(SqlUserObjectTableDescription.Instance.ConflictedColumn, DbType.Boolean, false),
                [SqlUserObjectTableDescription.Instance.FromAutoConfigColumn] = new SqlColumnValue(SqlUserObjectTableDescription.Instance.FromAutoConfigColumn, DbType.Boolean, context.FromAutoConfiguration),
            },
            new[] { objectIdColumn });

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

        // Otherwise the existing user-object row for this object id and user id is deleted.
        var deleteFromUserBuilder = new SqlDeleteCommandBuilder(SqlUserObjectTableDescription.Instance.Name);
        deleteFromUserBuilder.Where.AddRange(objectIdColumn, userIdColumn);
        using DbCommand deleteCommand = deleteFromUserBuilder.Build(provider);
        builder.WriteCommand(deleteCommand);

        builder.Unindent();
        builder.WriteKeyword("END");
    }
}
