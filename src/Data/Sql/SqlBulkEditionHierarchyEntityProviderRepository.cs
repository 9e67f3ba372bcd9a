/*
 * Fetches the ids of objects below a hierarchy entity through a stored procedure, filtered by the
 * given types and passing the current user when one is defined. Each call opens its own connection
 * and builds the command with SqlBulkEditionHierarchyEntityCommandBuilder. It reads the first
 * column of every row as a Guid and wraps the list in a response; no state is shared between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;

namespace FendaVia.Em2s.Data.Sql
{
    /// <summary>
    /// Represents a repository which use SQL provider for to bulk update entities of a hierarchy siply.
    /// </summary>
    public class SqlBulkEditionHierarchyEntityProviderRepository : IBulkEditionHierarchyEntityProviderRepository
    {
        private readonly IConfiguration configuration;
        private readonly IConfigurationUserIdentityProvider configurationUserIdentityProvider;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SqlBulkEditionHierarchyEntityProviderRepository"/> class.
        /// </summary>
        /// <param name="configuration">
        /// The <see cref="IConfiguration"/> to use.
        /// </param>
        /// <param name="configurationUserIdentityProvider">
        /// The <see cref="IConfigurationUserIdentityProvider"/> to use to identify the context of user
        /// retrieving configurations.
        /// </param>
        public SqlBulkEditionHierarchyEntityProviderRepository(
            IConfiguration configuration,
            IConfigurationUserIdentityProvider configurationUserIdentityProvider)
        {
            this.configuration = configuration;
            this.configurationUserIdentityProvider = configurationUserIdentityProvider;
        }

        /// <inheritdoc/>
        public async Task<BulkEditionDescendentEntitiesResponse> GetAllDescendentEntitiesIdsAsync(
            IEnumerable<Type> types,
            Guid? hierarchyEntityId,
            CancellationToken cancellationToken)
        {
            List<Guid> results = new List<Guid>();
            // The connection string is looked up under this name, and SqlConfiguration applies its
            // default fallback.
            string connectionString = SqlConfiguration.GetConnectionStringWithDefaultFallback(
                this.configuration,
                "DefaultEm2sRepository");
            // The await using blocks dispose the reader, the command and the connection on both
            // return paths.
            await using (var connection = new SqlConnection(connectionString))
            {
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
                // The user is read on every call. When the user is undefined, the command is built
                // without a user id parameter.
                var user = this.configurationUserIdentityProvider.GetUser();
                await using (var command = SqlBulkEditionHierarchyEntityCommandBuilder.Build(
                        connection,
                        hierarchyEntityId,
                        types,
                        user))
                {
                    await using (var reader = await command.ExecuteReaderAsync(cancellationToken)
                        .ConfigureAwait(false))
                    {
                        bool canReadNextObjectRow = await reader.ReadAsync(cancellationToken)
                            .ConfigureAwait(false);
                        // An empty result set returns a response with an empty list rather than
                        // null.
                        if (!canReadNextObjectRow)
                        {
                            return new BulkEditionDescendentEntitiesResponse(results);
                        }

                        // The first row has already been read above, so the loop body comes before
                        // the next ReadAsync.
                        do
                        {
                            // Column 0 must hold a non-null Guid; GetGuid throws on a null or
                            // non-Guid value.
                            Guid objectId = reader.GetGuid(SqlBulkEditionHierarchyEntityCommandBuilder.ObjectIdIndex);
                            results.Add(objectId);
                            canReadNextObjectRow = await reader.ReadAsync(cancellationToken)
                                .ConfigureAwait(false);
                        }
                        while (canReadNextObjectRow);

                        await connection.CloseAsync();
                        return new BulkEditionDescendentEntitiesResponse(results);
                    }
                }
            }
        }
    }
}
