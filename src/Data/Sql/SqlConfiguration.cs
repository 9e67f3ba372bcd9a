using Microsoft.Extensions.Configuration;

namespace FendaVia.Em2s.Data.Sql
{
    /// <summary>
    /// Reads the connection strings of the SQL repositories from the configuration.
    /// </summary>
    internal static class SqlConfiguration
    {
        /// <summary>
        /// The connection string used by the repositories that have none of their own.
        /// </summary>
        private const string DefaultConnectionStringName = "DefaultEm2sRepository";

        /// <summary>
        /// Gets the connection string of a name, or else the default one (DefaultEm2sRepository).
        /// </summary>
        /// <param name="configuration">The configuration; may be null, in which case there is no connection string.</param>
        /// <param name="name">The name of the connection string.</param>
        /// <returns>The connection string; null when neither is configured.</returns>
        public static string GetConnectionStringWithDefaultFallback(this IConfiguration configuration, string name)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));

            if (configuration == null)
            {
                return null;
            }

            string connectionString = configuration.GetConnectionString(name);
            if (string.IsNullOrEmpty(connectionString))
            {
                connectionString = configuration.GetConnectionString(DefaultConnectionStringName);
            }

            return string.IsNullOrEmpty(connectionString) ? null : connectionString;
        }
    }
}
