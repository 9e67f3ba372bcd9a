using Microsoft.Extensions.Configuration;

namespace FendaVia.Em2s.Tests
{
    /// <summary>
    /// The PostgreSQL that stubs/postgres/start runs: on 127.0.0.1, at the port EM2S_PG_PORT names (55432 by default).
    /// </summary>
    internal static class TestDatabase
    {
        /// <summary>
        /// The connection string of the database.
        /// </summary>
        public static string ConnectionString { get; } =
            "Host=127.0.0.1;Port=" + (Environment.GetEnvironmentVariable("EM2S_PG_PORT") ?? "55432") + ";Database=em2s;Username=postgres";

        /// <summary>
        /// The configuration the applications read their connection strings from, as the host's appsettings.json gives them.
        /// </summary>
        public static IConfiguration Configuration { get; } = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string> { ["ConnectionStrings:DefaultEm2sRepository"] = ConnectionString })
            .Build();
    }
}
