using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using FendaVia.Em2s.Data.Sql;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Stores the simulations in the table [em2s].[Simulation] of the execution repository's
    /// database (connection string ExecutionRepository, or else the default one).
    /// </summary>
    internal sealed class SqlSimulationRepository : ISimulationRepository
    {
        /// <summary>
        /// The name of the connection string.
        /// </summary>
        private const string ConnectionStringName = "ExecutionRepository";

        private readonly string connectionString;

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlSimulationRepository"/> class.
        /// </summary>
        /// <param name="configuration">The configuration that holds the connection string.</param>
        /// <exception cref="InvalidOperationException">The configuration has no connection string for the repository.</exception>
        public SqlSimulationRepository(IConfiguration configuration)
        {
            this.connectionString = configuration.GetConnectionStringWithDefaultFallback(ConnectionStringName);
            if (this.connectionString == null)
            {
                throw new InvalidOperationException(ExecutionResources.NoConnectionString.FormatCurrentCulture(ConnectionStringName));
            }
        }

        /// <summary>
        /// Inserts a simulation that has no identifier yet, or updates the one that has.
        /// </summary>
        /// <param name="simulation">The simulation.</param>
        /// <returns>The identifier of the simulation.</returns>
        /// <exception cref="InvalidOperationException">No simulation has the identifier given.</exception>
        public int Save(SimulationInfo simulation)
        {
            ValidationHelper.IsNotNull(simulation, nameof(simulation));

            using (DbConnection connection = this.Open())
            using (DbCommand command = connection.CreateCommand())
            {
                AddParameter(command, "ConfigurationVersionId", DbType.Int32, simulation.ConfigurationVersionId);
                AddParameter(command, "Name", DbType.String, simulation.Name);

                if (simulation.Id == null)
                {
                    command.CommandText = "INSERT INTO [em2s].[Simulation] ([ConfigurationVersionId], [Name]) OUTPUT INSERTED.[Id] VALUES (@ConfigurationVersionId, @Name)";
                    return Convert.ToInt32(command.ExecuteScalar());
                }

                command.CommandText = "UPDATE [em2s].[Simulation] SET [ConfigurationVersionId] = @ConfigurationVersionId, [Name] = @Name WHERE [Id] = @Id";
                AddParameter(command, "Id", DbType.Int32, simulation.Id.Value);
                if (command.ExecuteNonQuery() == 0)
                {
                    throw new InvalidOperationException(ExecutionResources.SimulationDoesNotExist.FormatCurrentCulture(simulation.Id.Value));
                }

                return simulation.Id.Value;
            }
        }

        /// <summary>
        /// Gets the simulations that match every value the criteria sets, in the order of their identifiers.
        /// </summary>
        /// <param name="query">The criteria.</param>
        /// <returns>The simulations.</returns>
        public SimulationInfo[] Get(SimulationCriteria query)
        {
            ValidationHelper.IsNotNull(query, nameof(query));

            using (DbConnection connection = this.Open())
            using (DbCommand command = connection.CreateCommand())
            {
                var text = new StringBuilder("SELECT [Id], [ConfigurationVersionId], [Name] FROM [em2s].[Simulation] WHERE 1 = 1");
                if (query.SimulationId != null)
                {
                    text.Append(" AND [Id] = @Id");
                    AddParameter(command, "Id", DbType.Int32, query.SimulationId.Value);
                }

                if (query.VersionId != null)
                {
                    text.Append(" AND [ConfigurationVersionId] = @ConfigurationVersionId");
                    AddParameter(command, "ConfigurationVersionId", DbType.Int32, query.VersionId.Value);
                }

                if (query.Name != null)
                {
                    text.Append(" AND [Name] = @Name");
                    AddParameter(command, "Name", DbType.String, query.Name);
                }

                text.Append(" ORDER BY [Id]");
                command.CommandText = text.ToString();

                var simulations = new List<SimulationInfo>();
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        simulations.Add(new SimulationInfo(reader.GetInt32(0), reader.GetInt32(1), reader.GetString(2)));
                    }
                }

                return simulations.ToArray();
            }
        }

        /// <summary>
        /// Deletes a simulation.
        /// </summary>
        /// <param name="simulation">The simulation.</param>
        public void Delete(Simulation simulation)
        {
            ValidationHelper.IsNotNull(simulation, nameof(simulation));

            using (DbConnection connection = this.Open())
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = "DELETE FROM [em2s].[Simulation] WHERE [Id] = @Id";
                AddParameter(command, "Id", DbType.Int32, simulation.Id);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Adds a parameter to a command.
        /// </summary>
        private static void AddParameter(DbCommand command, string name, DbType type, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = "@" + name;
            parameter.DbType = type;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Opens a connection to the database.
        /// </summary>
        private DbConnection Open()
        {
            DbConnection connection = SqlClientFactory.Instance.CreateConnection();
            connection.ConnectionString = this.connectionString;
            connection.Open();
            return connection;
        }
    }
}
