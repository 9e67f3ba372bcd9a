using System;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace FendaVia.Em2s.Data.Sql
{
    /// <summary>
    /// A database reached through a provider and a connection string, which records the version of
    /// its schema for each application that uses it (table [em2s].[DatabaseVersion]).
    /// </summary>
    internal sealed class SqlDatabase
    {
        private const string Schema = "em2s";
        private const string VersionTable = "DatabaseVersion";
        private const string ApplicationNameColumn = "ApplicationName";
        private const string VersionColumn = "Version";

        private readonly DbProviderFactory databaseProviderFactory;
        private readonly string connectionString;

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlDatabase"/> class.
        /// </summary>
        /// <param name="databaseProviderFactory">The provider of the database.</param>
        /// <param name="connectionString">The connection string of the database.</param>
        public SqlDatabase(DbProviderFactory databaseProviderFactory, string connectionString)
        {
            ValidationHelper.IsNotNull(databaseProviderFactory, nameof(databaseProviderFactory));
            ValidationHelper.IsNotNullOrWhiteSpace(connectionString, nameof(connectionString));

            this.databaseProviderFactory = databaseProviderFactory;
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Checks that the database records a schema version for the application, and that it is
        /// not lower than the version of the assembly of the component that needs it.
        /// </summary>
        /// <param name="provider">The provider of the database.</param>
        /// <param name="connectionString">The connection string of the database.</param>
        /// <param name="component">The component that needs the database; its assembly version is the version required.</param>
        /// <param name="applicationName">The application whose version is read.</param>
        /// <exception cref="InvalidOperationException">The database records no version for the application, or a lower one.</exception>
        public static void CheckRequiredDatabaseVersion(DbProviderFactory provider, string connectionString, object component, string applicationName)
        {
            ValidationHelper.IsNotNull(provider, nameof(provider));
            ValidationHelper.IsNotNullOrWhiteSpace(connectionString, nameof(connectionString));
            ValidationHelper.IsNotNull(component, nameof(component));
            ValidationHelper.IsNotNullOrWhiteSpace(applicationName, nameof(applicationName));

            Version requiredVersion = component.GetType().Assembly.GetName().Version;
            Version version = new SqlDatabase(provider, connectionString).GetVersion(applicationName);

            if (version == null)
            {
                throw new InvalidOperationException(StringHelper.FormatCurrentCulture(
                    "The database records no version for the application {0}.", applicationName));
            }

            if (requiredVersion != null && version < requiredVersion)
            {
                throw new InvalidOperationException(StringHelper.FormatCurrentCulture(
                    "The database version {0} of the application {1} is lower than the version {2} that {3} requires.",
                    version,
                    applicationName,
                    requiredVersion,
                    component.GetType().FullName));
            }
        }

        /// <summary>
        /// Reads the schema version that the database records for an application.
        /// </summary>
        /// <param name="applicationName">The application whose version is read.</param>
        /// <returns>The version; null when the database records none for the application.</returns>
        public Version GetVersion(string applicationName)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(applicationName, nameof(applicationName));

            DbCommand command;
            using (var builder = new SqlCommandBuilder(this.databaseProviderFactory))
            {
                builder.WriteKeyword("SELECT");
                builder.WriteColumn(VersionColumn);
                builder.WriteKeyword("FROM");
                builder.WriteTable(VersionTable, null, Schema);
                builder.WriteKeyword("WHERE");
                builder.WriteColumn(ApplicationNameColumn);
                builder.WriteOperator("=");
                builder.WriteParameter(StringHelper.ToLowerFirstLetter(ApplicationNameColumn), DbType.String, applicationName);
                command = builder.Build();
            }

            using (command)
            using (DbConnection connection = this.databaseProviderFactory.CreateConnection())
            {
                connection.ConnectionString = this.connectionString;
                connection.Open();
                command.Connection = connection;

                object value = command.ExecuteScalar();
                if (value == null || value is DBNull)
                {
                    return null;
                }

                return Version.Parse(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }
    }
}
