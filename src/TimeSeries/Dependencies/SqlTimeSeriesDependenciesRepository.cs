using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Data.Sql;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;

namespace FendaVia.Em2s.TimeSeries.Dependencies
{
    /// <summary>
    /// Stores the dependencies of the time series in the table [em2s].[TimeSeriesDependency] of the
    /// configuration repository's database (connection string ConfigurationRepository, or else the
    /// default one).
    /// </summary>
    internal sealed class SqlTimeSeriesDependenciesRepository : ITimeSeriesDependenciesRepository
    {
        /// <summary>
        /// The name of the connection string.
        /// </summary>
        private const string ConnectionStringName = "ConfigurationRepository";

        private readonly string connectionString;

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlTimeSeriesDependenciesRepository"/> class.
        /// </summary>
        /// <param name="configuration">The configuration that holds the connection string.</param>
        /// <exception cref="InvalidOperationException">The configuration has no connection string for the repository.</exception>
        public SqlTimeSeriesDependenciesRepository(IConfiguration configuration)
        {
            this.connectionString = configuration.GetConnectionStringWithDefaultFallback(ConnectionStringName)
                ?? throw new InvalidOperationException(StringHelper.FormatCurrentCulture(ConfigurationResources.NoConnectionString, ConnectionStringName));
        }

        /// <summary>
        /// Deletes the dependencies of a series.
        /// </summary>
        /// <param name="timeSeriesId">The identifier of the series.</param>
        /// <param name="cancellationToken">The token to cancel the operation.</param>
        public async Task DeleteTimeSeriesDependenciesAsync(Guid timeSeriesId, CancellationToken cancellationToken = default)
        {
            await using DbConnection connection = await this.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using DbCommand command = connection.CreateCommand();
            command.CommandText = "DELETE FROM [em2s].[TimeSeriesDependency] WHERE [TimeSeriesId] = @TimeSeriesId";
            AddParameter(command, "TimeSeriesId", timeSeriesId);
            await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the identifiers of the series a series depends on.
        /// </summary>
        /// <param name="timeSeriesId">The identifier of the series.</param>
        /// <param name="cancellationToken">The token to cancel the operation.</param>
        /// <returns>The identifiers of its input series.</returns>
        public Task<IReadOnlyCollection<Guid>> GetPredecessorsIdentifiersAsync(Guid timeSeriesId, CancellationToken cancellationToken = default)
        {
            return this.GetIdentifiersAsync("SELECT [DependencyId] FROM [em2s].[TimeSeriesDependency] WHERE [TimeSeriesId] = @Id", timeSeriesId, cancellationToken);
        }

        /// <summary>
        /// Gets the identifiers of the series that depend on a series.
        /// </summary>
        /// <param name="timeSeriesId">The identifier of the series.</param>
        /// <param name="cancellationToken">The token to cancel the operation.</param>
        /// <returns>The identifiers of the series it is an input of.</returns>
        public Task<IReadOnlyCollection<Guid>> GetSuccessorsIdentifiersAsync(Guid timeSeriesId, CancellationToken cancellationToken = default)
        {
            return this.GetIdentifiersAsync("SELECT [TimeSeriesId] FROM [em2s].[TimeSeriesDependency] WHERE [DependencyId] = @Id", timeSeriesId, cancellationToken);
        }

        /// <summary>
        /// Replaces the dependencies of a series, in one transaction.
        /// </summary>
        /// <param name="timeSeriesId">The identifier of the series.</param>
        /// <param name="dependenciesId">The identifiers of its input series.</param>
        /// <param name="cancellationToken">The token to cancel the operation.</param>
        public async Task UpdateTimeSeriesDependencies(Guid timeSeriesId, IEnumerable<Guid> dependenciesId, CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(dependenciesId, nameof(dependenciesId));

            await using DbConnection connection = await this.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using DbTransaction transaction = await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
            await using (DbCommand command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "DELETE FROM [em2s].[TimeSeriesDependency] WHERE [TimeSeriesId] = @TimeSeriesId";
                AddParameter(command, "TimeSeriesId", timeSeriesId);
                await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }

            foreach (Guid dependencyId in dependenciesId.Distinct())
            {
                await using DbCommand command = connection.CreateCommand();
                command.Transaction = transaction;
                command.CommandText = "INSERT INTO [em2s].[TimeSeriesDependency] ([TimeSeriesId], [DependencyId]) VALUES (@TimeSeriesId, @DependencyId)";
                AddParameter(command, "TimeSeriesId", timeSeriesId);
                AddParameter(command, "DependencyId", dependencyId);
                await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }

            await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Nothing is held between the operations.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Reads the identifiers a query selects for an identifier.
        /// </summary>
        private async Task<IReadOnlyCollection<Guid>> GetIdentifiersAsync(string query, Guid id, CancellationToken cancellationToken)
        {
            await using DbConnection connection = await this.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using DbCommand command = connection.CreateCommand();
            command.CommandText = query;
            AddParameter(command, "Id", id);

            var identifiers = new List<Guid>();
            await using DbDataReader reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            {
                identifiers.Add(reader.GetGuid(0));
            }

            return identifiers;
        }

        /// <summary>
        /// Adds an identifier parameter to a command.
        /// </summary>
        private static void AddParameter(DbCommand command, string name, Guid value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = "@" + name;
            parameter.DbType = DbType.Guid;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Opens a connection to the database.
        /// </summary>
        private async Task<DbConnection> OpenAsync(CancellationToken cancellationToken)
        {
            DbConnection connection = SqlClientFactory.Instance.CreateConnection();
            connection.ConnectionString = this.connectionString;
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
            return connection;
        }
    }
}
