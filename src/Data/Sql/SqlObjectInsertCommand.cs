/*
 * Produces one insert command for a new object row, aimed at the user-object table when the
 * context names a user and at the object table otherwise. Create builds the command once. Execute
 * binds it to the caller's open transaction and returns the affected-row count, and Dispose
 * releases it, so Execute has to come first.
 */
namespace FendaVia.Em2s.Data.Sql;

using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics.Contracts;

internal sealed class SqlObjectInsertCommand : ISqlObjectRepositoryPersistanceCommand, IDisposable
{
    private DbCommand command;

    private SqlObjectInsertCommand(DbCommand command)
    {
        ValidationHelper.IsNotNull(command, "command");

        this.command = command;
    }

    public static SqlObjectInsertCommand Create(DbProviderFactory provider, SqlObjectRow @object, ObjectRepositoryContext context)
    {
        ValidationHelper.IsNotNull(provider, "provider");
        ValidationHelper.IsNotNull(@object, "object");
        ValidationHelper.IsNotNull(context, "context");

        SqlInsertCommandBuilder builder;
        // A user-scoped insert always records the user id, conflicted as false, the
        // auto-configuration flag and the current configuration version as the start version.
        if (context.User.IsDefined == true)
        {
            builder = new SqlInsertCommandBuilder(SqlUserObjectTableDescription.Instance.Name);
            builder.Values.Add(new SqlColumnValue(SqlObjectTableDescription.Instance.IdColumn, DbType.Guid, @object.Id));
            builder.Values.Add(new SqlColumnValue(SqlObjectTableDescription.Instance.RootIdColumn, DbType.Guid, @object.RootId));
            // The type is stored by the short name returned from GetShortTypeName, not by its full
            // name.
            builder.Values.Add(new SqlColumnValue(SqlObjectTableDescription.Instance.TypeNameColumn, DbType.String, @object.Type.GetShortTypeName()));
            builder.Values.Add(new SqlColumnValue(SqlUserObjectTableDescription.Instance.UserIdColumn, DbType.String, context.User.UserId));
            builder.Values.Add(new SqlColumnValue(SqlUserObjectTableDescription.Instance.ConflictedColumn, DbType.Boolean, false));
            builder.Values.Add(new SqlColumnValue(SqlUserObjectTableDescription.Instance.FromAutoConfigColumn, DbType.Boolean, context.FromAutoConfiguration));
            builder.Values.Add(new SqlColumnValue(SqlObjectTableDescription.Instance.StartConfigurationVersionIdColumn, DbType.Int32, context.ConfigurationVersionId));
        }
        else
        {
            // The object table insert carries only the id, the root id and the short type name,
            // plus the start version when the context is a configuration one.
            builder = new SqlInsertCommandBuilder(SqlObjectTableDescription.Instance.Name);
            builder.Values.Add(new SqlColumnValue(SqlObjectTableDescription.Instance.IdColumn, DbType.Guid, @object.Id));
            builder.Values.Add(new SqlColumnValue(SqlObjectTableDescription.Instance.RootIdColumn, DbType.Guid, @object.RootId));
            builder.Values.Add(new SqlColumnValue(SqlObjectTableDescription.Instance.TypeNameColumn, DbType.String, @object.Type.GetShortTypeName()));
            if (context.IsConfiguration == true)
            {
                builder.Values.Add(new SqlColumnValue(SqlObjectTableDescription.Instance.StartConfigurationVersionIdColumn, DbType.Int32, context.ConfigurationVersionId));
            }
        }

        return new SqlObjectInsertCommand(builder.Build(provider, false, null));
    }

    public int Execute(DbTransaction transaction)
    {
        ValidationHelper.IsNotNull(transaction, "transaction");
        ValidationHelper.IsNotNull(transaction.Connection, nameof(DbTransaction.Connection));
        ContractReboot.Requires<ArgumentException>(transaction.Connection.State == ConnectionState.Open, null);

        // Connection, timeout and transaction are taken from the passed transaction on each call,
        // so the command always runs inside the transaction it is given.
        this.command.Connection = transaction.Connection;
        this.command.CommandTimeout = transaction.Connection.ConnectionTimeout;
        this.command.Transaction = transaction;

        return this.command.ExecuteNonQuery();
    }

    public void Dispose()
    {
        // Setting the field to null makes repeated Dispose calls do nothing.
        if (this.command != null)
        {
            this.command.Dispose();
            this.command = null;
        }
    }
}
