// Stand-in for Microsoft.Data.SqlClient over PostgreSQL: SqlDataReader, over an NpgsqlDataReader,
// giving back what SqlClient would: GetValue of a timestamptz (SQL Server datetimeoffset) is a
// DateTimeOffset, of a timestamp (datetime) a DateTime (UTC, as every time is stored); a bytea
// column named …GeometryValue… (geometry in SQL Server) reports "sys.geometry" as its data type
// name and is read with GetStream; column names come back with the case the SQL text wrote them in.
using System.Collections;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace Microsoft.Data.SqlClient;

public sealed class SqlDataReader : DbDataReader
{
    private readonly NpgsqlCommand command;
    private readonly NpgsqlDataReader inner;
    private readonly IReadOnlyDictionary<string, string> names;

    internal SqlDataReader(NpgsqlCommand command, NpgsqlDataReader inner, IReadOnlyDictionary<string, string> names)
    {
        this.command = command;
        this.inner = inner;
        this.names = names;
    }

    public override int Depth => inner.Depth;
    public override int FieldCount => inner.FieldCount;
    public override bool HasRows => inner.HasRows;
    public override bool IsClosed => inner.IsClosed;
    public override int RecordsAffected => inner.RecordsAffected;
    public override object this[int ordinal] => GetValue(ordinal);
    public override object this[string name] => GetValue(GetOrdinal(name));

    public override bool Read() => inner.Read();
    public override Task<bool> ReadAsync(CancellationToken cancellationToken) => inner.ReadAsync(cancellationToken);
    public override bool NextResult() => inner.NextResult();
    public override void Close() => inner.Close();

    public override string GetName(int ordinal)
    {
        string name = inner.GetName(ordinal);
        return names.TryGetValue(name, out var written) ? written : name;
    }

    public override int GetOrdinal(string name) => inner.GetOrdinal(name);

    public override string GetDataTypeName(int ordinal) =>
        IsGeometry(ordinal) ? "sys.geometry" : inner.GetDataTypeName(ordinal);

    public override Type GetFieldType(int ordinal) => inner.GetDataTypeName(ordinal) switch
    {
        "timestamp with time zone" => typeof(DateTimeOffset),
        _ => inner.GetFieldType(ordinal),
    };

    public override object GetValue(int ordinal)
    {
        if (inner.IsDBNull(ordinal)) return DBNull.Value;
        return inner.GetDataTypeName(ordinal) switch
        {
            "timestamp with time zone" => new DateTimeOffset(inner.GetDateTime(ordinal)),
            "timestamp without time zone" => DateTime.SpecifyKind(inner.GetDateTime(ordinal), DateTimeKind.Utc),
            _ => inner.GetValue(ordinal),
        };
    }

    public override int GetValues(object[] values)
    {
        int count = Math.Min(values.Length, FieldCount);
        for (int i = 0; i < count; i++) values[i] = GetValue(i);
        return count;
    }

    public override bool IsDBNull(int ordinal) => inner.IsDBNull(ordinal);

    public override bool GetBoolean(int ordinal) => inner.GetBoolean(ordinal);
    /// <summary>
    /// Any value that Convert.ToByte accepts is returned here, while SqlClient throws
    /// InvalidCastException unless the column is tinyint.
    /// </summary>
    public override byte GetByte(int ordinal) => Convert.ToByte(inner.GetValue(ordinal));
    public override long GetBytes(int ordinal, long dataOffset, byte[]? buffer, int bufferOffset, int length) => inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
    public override char GetChar(int ordinal) => inner.GetChar(ordinal);
    public override long GetChars(int ordinal, long dataOffset, char[]? buffer, int bufferOffset, int length) => inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
    public override decimal GetDecimal(int ordinal) => inner.GetDecimal(ordinal);
    public override double GetDouble(int ordinal) => inner.GetDouble(ordinal);
    public override float GetFloat(int ordinal) => inner.GetFloat(ordinal);
    public override Guid GetGuid(int ordinal) => inner.GetGuid(ordinal);
    public override short GetInt16(int ordinal) => inner.GetInt16(ordinal);
    public override int GetInt32(int ordinal) => inner.GetInt32(ordinal);
    public override long GetInt64(int ordinal) => inner.GetInt64(ordinal);
    public override string GetString(int ordinal) => inner.GetString(ordinal);

    /// <summary>
    /// The Kind is always Utc here, while SqlClient gives Unspecified for datetime and datetime2
    /// values.
    /// </summary>
    public override DateTime GetDateTime(int ordinal) =>
        DateTime.SpecifyKind(inner.GetDateTime(ordinal), DateTimeKind.Utc);

    public override Stream GetStream(int ordinal) => new MemoryStream(inner.GetFieldValue<byte[]>(ordinal), writable: false);

    public override IEnumerator GetEnumerator() => new DbEnumerator(this);

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            inner.Dispose();
            command.Dispose();
        }
        base.Dispose(disposing);
    }

    private bool IsGeometry(int ordinal) =>
        inner.GetDataTypeName(ordinal) == "bytea"
        && inner.GetName(ordinal).Contains("geometry", StringComparison.OrdinalIgnoreCase);
}
