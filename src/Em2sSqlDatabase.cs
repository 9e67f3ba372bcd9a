/*
 * Supplies a fixed application name for database version bookkeeping, so callers can check or read
 * this library's version without passing the name. Both methods forward to SqlDatabase.
 */
using System;
using System.Data.Common;
using FendaVia.Em2s.Data.Sql;

namespace FendaVia.Em2s {
    internal static class Em2sSqlDatabase {
        /// <summary>
        /// Both methods pass this name, so the version that CheckRequiredDatabaseVersion checks is
        /// the one GetEm2sVersion reads.
        /// </summary>
        private const string Em2sApplicationName = "Em2s";

        public static void CheckRequiredDatabaseVersion(DbProviderFactory provider, string connectionString, object component) {
            ValidationHelper.IsNotNull(provider, "provider");
            ValidationHelper.IsNotNullOrWhiteSpace(connectionString, "connectionString");
            ValidationHelper.IsNotNull(component, "component");

            SqlDatabase.CheckRequiredDatabaseVersion(provider, connectionString, component, Em2sApplicationName);
        }

        public static Version GetEm2sVersion(this SqlDatabase database) {
            ValidationHelper.IsNotNull(database, "database");

            return database.GetVersion(Em2sApplicationName);
        }
    }
}
