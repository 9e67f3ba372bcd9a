// Stand-in for Microsoft.Data.SqlClient over PostgreSQL: SqlClientFactory, SqlConnection,
// SqlTransaction and SqlConnectionStringBuilder, over an NpgsqlConnection. A connection string
// may be written for SQL Server ("Data Source=127.0.0.1,55432;Initial Catalog=em2s;User ID=…") or
// for Npgsql ("Host=127.0.0.1;Port=55432;Database=em2s;Username=postgres"); either is turned into
// an Npgsql one when the connection opens, SQL Server-only keywords (Type System Version, Encrypt,
// TrustServerCertificate, Integrated Security, MultipleActiveResultSets…) being dropped.
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Npgsql;

namespace Microsoft.Data.SqlClient;

/// <summary>
/// CreateConnectionStringBuilder, CreateDataAdapter and CreateCommandBuilder are not overridden, so
/// they give DbProviderFactory's null, unlike SqlClient's factory, which returns its own objects.
/// </summary>
public sealed class SqlClientFactory : DbProviderFactory
{
    public static readonly SqlClientFactory Instance = new();

    private SqlClientFactory()
    {
    }

    public override DbCommand CreateCommand() => new SqlCommand();
    public override DbConnection CreateConnection() => new SqlConnection();
    public override DbParameter CreateParameter() => new SqlParameter();
}

public sealed class SqlConnection : DbConnection
{
    private readonly NpgsqlConnection inner = new();
    private string connectionString = "";

    public SqlConnection()
    {
    }

    public SqlConnection(string connectionString)
    {
        ConnectionString = connectionString;
    }

    [AllowNull]
    public override string ConnectionString
    {
        get => connectionString;
        // Keywords that neither ToNpgsql nor Npgsql knows are dropped without error here, unlike
        // SqlClient, which throws ArgumentException for an unknown keyword.
        set
        {
            connectionString = value ?? "";
            inner.ConnectionString = SqlConnectionStringBuilder.ToNpgsql(connectionString);
        }
    }

    /// <summary>Seconds; SQL Server's default is 15. The project's commands also take it as their timeout.</summary>
    public override int ConnectionTimeout => new SqlConnectionStringBuilder(connectionString).ConnectTimeout;

    public override string Database => inner.Database;
    public override string DataSource => inner.DataSource;
    public override string ServerVersion => inner.ServerVersion;
    public override ConnectionState State => inner.State;

    internal NpgsqlConnection Inner => inner;

    public new SqlTransaction BeginTransaction() => (SqlTransaction)BeginDbTransaction(IsolationLevel.Unspecified);

    public override void ChangeDatabase(string databaseName) => inner.ChangeDatabase(databaseName);
    public override void Close() => inner.Close();
    public new SqlCommand CreateCommand() => new() { Connection = this };
    public override void Open() => inner.Open();
    public override Task OpenAsync(CancellationToken cancellationToken) => inner.OpenAsync(cancellationToken);

    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) =>
        new SqlTransaction(this, inner.BeginTransaction(isolationLevel == IsolationLevel.Unspecified ? IsolationLevel.ReadCommitted : isolationLevel));

    protected override DbCommand CreateDbCommand() => CreateCommand();

    protected override void Dispose(bool disposing)
    {
        if (disposing) inner.Dispose();
        base.Dispose(disposing);
    }
}

public sealed class SqlTransaction : DbTransaction
{
    private readonly SqlConnection connection;

    internal SqlTransaction(SqlConnection connection, NpgsqlTransaction inner)
    {
        this.connection = connection;
        Inner = inner;
    }

    public override IsolationLevel IsolationLevel => Inner.IsolationLevel;
    internal NpgsqlTransaction Inner { get; }
    /// <summary>
    /// This always returns the connection, unlike SqlClient, whose SqlTransaction gives null here
    /// once it has been committed or rolled back.
    /// </summary>
    protected override DbConnection DbConnection => connection;

    public override void Commit() => Inner.Commit();
    public override void Rollback() => Inner.Rollback();

    protected override void Dispose(bool disposing)
    {
        if (disposing) Inner.Dispose();
        base.Dispose(disposing);
    }
}

/// <summary>
/// This builder accepts any keyword and keeps synonyms such as Connection Timeout and Timeout as
/// separate keys, unlike SqlClient's, which throws on an unknown keyword and stores every synonym
/// under one name.
/// </summary>
public sealed class SqlConnectionStringBuilder : DbConnectionStringBuilder
{
    private static readonly HashSet<string> SqlServerOnly = new(StringComparer.OrdinalIgnoreCase)
    {
        "integratedsecurity", "trustedconnection", "encrypt", "trustservercertificate", "multipleactiveresultsets",
        "typesystemversion", "persistsecurityinfo", "applicationintent", "multisubnetfailover", "connectretrycount",
        "connectretryinterval", "workstationid", "wsid", "packetsize", "attachdbfilename", "failoverpartner",
        "asynchronousprocessing", "async", "connectionreset", "enlist", "loadbalancetimeout", "connectionlifetime",
        "transactionbinding", "contextconnection", "userinstance", "columnencryptionsetting", "currentlanguage",
        "language", "authentication", "hostnameincertificate", "servercertificate", "ipaddresspreference",
        "poolblockingperiod", "replication", "networklibrary", "network", "net",
    };

    public SqlConnectionStringBuilder()
    {
    }

    public SqlConnectionStringBuilder(string? connectionString)
    {
        ConnectionString = connectionString ?? "";
    }

    public string TypeSystemVersion
    {
        get => Get("Type System Version") ?? "Latest";
        set => this["Type System Version"] = value;
    }

    public int ConnectTimeout
    {
        get => int.TryParse(Get("Connect Timeout", "Connection Timeout", "Timeout"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int t) ? t : 15;
        set => this["Connect Timeout"] = value;
    }

    private string? Get(params string[] keys)
    {
        foreach (var key in keys)
        {
            if (TryGetValue(key, out var value) && value is not null) return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
        return null;
    }

    /// <summary>Turns a SQL Server or Npgsql connection string into an Npgsql one.</summary>
    internal static string ToNpgsql(string connectionString)
    {
        var source = new DbConnectionStringBuilder { ConnectionString = connectionString };
        var pg = new NpgsqlConnectionStringBuilder();
        foreach (string key in source.Keys)
        {
            string value = Convert.ToString(source[key], CultureInfo.InvariantCulture) ?? "";
            string normal = key.Replace(" ", "").Replace("_", "").ToLowerInvariant();
            switch (normal)
            {
                case "datasource" or "server" or "address" or "addr" or "networkaddress":
                    ParseServer(value, out var host, out var port);
                    pg.Host = host;
                    if (port is not null) pg.Port = port.Value;
                    break;
                case "host":
                    pg.Host = value;
                    break;
                case "port":
                    pg.Port = int.Parse(value, CultureInfo.InvariantCulture);
                    break;
                case "initialcatalog" or "database":
                    pg.Database = value;
                    break;
                case "userid" or "uid" or "user" or "username":
                    pg.Username = value;
                    break;
                case "password" or "pwd":
                    pg.Password = value;
                    break;
                case "connecttimeout" or "connectiontimeout" or "timeout":
                    pg.Timeout = int.Parse(value, CultureInfo.InvariantCulture);
                    break;
                default:
                    if (SqlServerOnly.Contains(normal)) break;
                    try
                    {
                        pg[key] = value; // Pooling, Max Pool Size, Application Name, Command Timeout, Npgsql's own…
                    }
                    catch (ArgumentException)
                    {
                        // A keyword that means nothing to PostgreSQL.
                    }
                    break;
            }
        }
        if (string.IsNullOrEmpty(pg.Username)) pg.Username = "postgres";
        if (string.IsNullOrEmpty(pg.Timezone)) pg.Timezone = "UTC";
        pg.IncludeErrorDetail = true;
        return pg.ConnectionString;
    }

    /// <summary>"tcp:host\instance,port" -> host, port.</summary>
    private static void ParseServer(string value, out string host, out int? port)
    {
        string s = value.Trim();
        foreach (var prefix in new[] { "tcp:", "np:", "lpc:", "admin:" })
        {
            if (s.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) s = s[prefix.Length..];
        }
        port = null;
        int comma = s.IndexOf(',');
        if (comma >= 0)
        {
            port = int.Parse(s[(comma + 1)..].Trim(), CultureInfo.InvariantCulture);
            s = s[..comma];
        }
        int backslash = s.IndexOf('\\');
        if (backslash >= 0) s = s[..backslash];
        s = s.Trim();
        host = s is "" or "." or "(local)" ? "127.0.0.1" : s;
    }
}
