/*
 * Creates one SqlObjectRepositoryProvider per call, sharing the database provider factory and
 * connection string given at construction. Create picks a command builder for the repository
 * context, wraps both in SqlObjectRepositoryProviderContext, and constructs the provider, whose
 * constructor opens a new connection.
 */
using FendaVia.Em2s.Data;
using System.Data.Common;

namespace FendaVia.Em2s.Data.Sql;

internal sealed class SqlObjectRepositoryProviderFactory : IObjectRepositoryProviderFactory
{
    private readonly DbProviderFactory databaseProviderFactory;
    private readonly string connectionString;

    public SqlObjectRepositoryProviderFactory(DbProviderFactory databaseProviderFactory, string connectionString)
    {
        ValidationHelper.IsNotNull(databaseProviderFactory, "databaseProviderFactory");
        ValidationHelper.IsNotNullOrWhiteSpace(connectionString, "connectionString");

        this.databaseProviderFactory = databaseProviderFactory;
        this.connectionString = connectionString;
    }

    public IObjectRepositoryProvider Create(ObjectRepositoryContext context)
    {
        ValidationHelper.IsNotNull(context, "context");

        ISqlObjectRepositoryProviderCommandBuilder commandBuilder;

        // The execution builder is used only when IsExecution is true; every other context gets
        // the configuration builder.
        if (context.IsExecution)
        {
            commandBuilder = new ExecutionSqlObjectRepositoryProviderCommandBuilder(this.databaseProviderFactory, context);
        }
        else
        {
            commandBuilder = new ConfigurationSqlObjectRepositoryProviderCommandBuilder(this.databaseProviderFactory, context);
        }

        var sqlContext = new SqlObjectRepositoryProviderContext(context, commandBuilder);

        // Each call opens its own connection, so every returned provider must be disposed by its
        // caller.
        return new SqlObjectRepositoryProvider(this.databaseProviderFactory, sqlContext, this.connectionString);
    }
}
