// Stand-in for Microsoft.Data.SqlClient over PostgreSQL: SqlCommand. The T-SQL text is translated
// (TSqlTranslator) and run through Npgsql statement by statement; an `IF [NOT] EXISTS (…) BEGIN …
// END ELSE BEGIN … END` batch is run on the client side: the test first, then the chosen branch,
// whose row count is the count returned. CommandType.StoredProcedure runs
// `SELECT * FROM schema.name(param => value, …)` (the procedures are PostgreSQL functions).
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using Npgsql;

namespace Microsoft.Data.SqlClient;

/// <summary>
/// Commands are split into units. ExecuteNonQuery runs every unit in turn and sums the row counts
/// Npgsql reports, returning -1 when none reported one. ExecuteDbDataReader runs all units but the
/// last. If the last unit is an IF, it tests the condition and repeats with the chosen branch;
/// otherwise it opens the reader on that final statement and disposes the Npgsql command if opening
/// fails.
/// </summary>
public sealed class SqlCommand : DbCommand
{
    private readonly SqlParameterCollection parameters = new();
    private string commandText = "";
    private SqlConnection? connection;
    private SqlTransaction? transaction;

    public SqlCommand()
    {
    }

    public SqlCommand(string? commandText)
    {
        CommandText = commandText;
    }

    [AllowNull]
    public override string CommandText
    {
        get => commandText;
        set => commandText = value ?? "";
    }

    public override int CommandTimeout { get; set; } = 30;
    public override CommandType CommandType { get; set; } = CommandType.Text;
    public override bool DesignTimeVisible { get; set; }
    public override UpdateRowSource UpdatedRowSource { get; set; }

    public new SqlConnection? Connection
    {
        get => connection;
        set => connection = value;
    }

    public new SqlParameterCollection Parameters => parameters;

    public new SqlTransaction? Transaction
    {
        get => transaction;
        set => transaction = value;
    }

    protected override DbConnection? DbConnection
    {
        get => connection;
        set => connection = value as SqlConnection ?? (value is null ? null : throw new InvalidCastException("SqlCommand needs a SqlConnection."));
    }

    protected override DbParameterCollection DbParameterCollection => parameters;

    protected override DbTransaction? DbTransaction
    {
        get => transaction;
        set => transaction = value as SqlTransaction ?? (value is null ? null : throw new InvalidCastException("SqlCommand needs a SqlTransaction."));
    }

    /// <summary>
    /// This does nothing in this stub, unlike SqlClient, which tries to cancel a running command.
    /// </summary>
    public override void Cancel()
    {
    }

    /// <summary>
    /// This does nothing in this stub, unlike SqlClient, which marks the command to be prepared on
    /// the server.
    /// </summary>
    public override void Prepare()
    {
    }

    public new SqlDataReader ExecuteReader() => (SqlDataReader)ExecuteDbDataReader(CommandBehavior.Default);

    public override int ExecuteNonQuery()
    {
        var names = new Dictionary<string, string>();
        int total = 0;
        bool counted = false;
        Run(Units(), names, ref total, ref counted);
        return counted ? total : -1;
    }

    public override object? ExecuteScalar()
    {
        using var reader = ExecuteReader();
        return reader.Read() && reader.FieldCount > 0 ? reader.GetValue(0) : null;
    }

    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
    {
        var names = new Dictionary<string, string>(StringComparer.Ordinal);
        var units = Units();
        int total = 0;
        bool counted = false;
        while (true)
        {
            if (units.Count == 0) throw new InvalidOperationException("The command has no statement that returns rows.");
            // Rows from statements before the last are lost here, because those statements run as
            // non-queries. SqlClient instead gives the reader every result set of the batch
            // through NextResult.
            Run(units.Take(units.Count - 1).ToList(), names, ref total, ref counted);
            switch (units[^1])
            {
                case IfUnit @if:
                    units = Test(@if, names) ? @if.Then : @if.Else;
                    break;
                case var last:
                {
                    var pg = last is ProcedureUnit procedure
                        ? TSqlTranslator.TranslateProcedureCall(procedure.Name, parameters, names)
                        : TSqlTranslator.Translate(((StatementUnit)last).Tokens, parameters, names);
                    var command = CreateNpgsqlCommand(pg);
                    try
                    {
                        return new SqlDataReader(command, command.ExecuteReader(behavior), names);
                    }
                    catch
                    {
                        command.Dispose();
                        throw;
                    }
                }
            }
        }
    }

    private List<Unit> Units()
    {
        if (connection is null) throw new InvalidOperationException("ExecuteReader/ExecuteNonQuery: Connection property has not been initialized.");
        if (connection.State != ConnectionState.Open) throw new InvalidOperationException("The connection is not open.");
        if (CommandType == CommandType.StoredProcedure) return [new ProcedureUnit(commandText)];
        return TSqlTranslator.Parse(commandText);
    }

    private void Run(List<Unit> units, Dictionary<string, string> names, ref int total, ref bool counted)
    {
        foreach (var unit in units)
        {
            switch (unit)
            {
                case ProcedureUnit procedure:
                    using (var command = CreateNpgsqlCommand(TSqlTranslator.TranslateProcedureCall(procedure.Name, parameters, names)))
                    {
                        command.ExecuteNonQuery();
                    }
                    break;
                case StatementUnit statement:
                    using (var command = CreateNpgsqlCommand(TSqlTranslator.Translate(statement.Tokens, parameters, names)))
                    {
                        int count = command.ExecuteNonQuery();
                        if (count >= 0)
                        {
                            total += count;
                            counted = true;
                        }
                    }
                    break;
                case IfUnit @if:
                    Run(Test(@if, names) ? @if.Then : @if.Else, names, ref total, ref counted);
                    break;
            }
        }
    }

    private bool Test(IfUnit @if, Dictionary<string, string> names)
    {
        using var command = CreateNpgsqlCommand(TSqlTranslator.TranslateCondition(@if.Condition, parameters, names));
        return command.ExecuteScalar() is true;
    }

    private NpgsqlCommand CreateNpgsqlCommand(PgStatement statement)
    {
        var command = new NpgsqlCommand(statement.Sql, connection!.Inner, transaction?.Inner)
        {
            CommandTimeout = CommandTimeout,
        };
        foreach (var parameter in statement.Parameters) command.Parameters.Add(parameter.ToNpgsql());
        return command;
    }

    protected override DbParameter CreateDbParameter() => new SqlParameter();

    private sealed class ProcedureUnit(string name) : Unit
    {
        public string Name { get; } = name;
    }
}
