// Stand-in for Microsoft.Data.SqlClient over PostgreSQL: SqlParameter and SqlParameterCollection,
// and the conversion of a parameter to a positional Npgsql parameter of the matching PostgreSQL
// type (DateTimeOffset values go as UTC, as Npgsql only takes offset 0 for timestamptz; DateTime
// values go as SQL Server's datetime: the wall-clock time, UTC assumed where the kind is unknown).
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Npgsql;
using NpgsqlTypes;

namespace Microsoft.Data.SqlClient;

/// <summary>
/// Precision and Scale are not overridden, so DbParameter's base gives 0 and ignores writes, unlike
/// SqlClient's SqlParameter, which keeps them.
/// </summary>
public sealed class SqlParameter : DbParameter
{
    private DbType? dbType;
    private string parameterName = "";
    private string sourceColumn = "";

    public SqlParameter()
    {
    }

    public SqlParameter(string parameterName, object? value)
    {
        ParameterName = parameterName;
        Value = value;
    }

    /// <summary>The type set, or else the one SQL Server would infer from the value.</summary>
    public override DbType DbType
    {
        get => dbType ?? Infer(Value) ?? DbType.String;
        set => dbType = value;
    }

    public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
    public override bool IsNullable { get; set; }

    [AllowNull]
    public override string ParameterName
    {
        get => parameterName;
        set => parameterName = value ?? "";
    }

    public override int Size { get; set; }

    [AllowNull]
    public override string SourceColumn
    {
        get => sourceColumn;
        set => sourceColumn = value ?? "";
    }

    public override bool SourceColumnNullMapping { get; set; }
    public override object? Value { get; set; }

    public override void ResetDbType() => dbType = null;

    /// <summary>
    /// Unsigned integer values get a type here, while SqlClient rejects them as having no mapping
    /// to a SQL Server type.
    /// </summary>
    private static DbType? Infer(object? value) => value switch
    {
        null or DBNull => null,
        string or char or char[] => DbType.String,
        Guid => DbType.Guid,
        bool => DbType.Boolean,
        byte => DbType.Byte,
        sbyte => DbType.SByte,
        short => DbType.Int16,
        ushort => DbType.UInt16,
        int => DbType.Int32,
        uint => DbType.UInt32,
        long => DbType.Int64,
        ulong => DbType.UInt64,
        decimal => DbType.Decimal,
        double => DbType.Double,
        float => DbType.Single,
        DateTime => DbType.DateTime,
        DateTimeOffset => DbType.DateTimeOffset,
        TimeSpan => DbType.Time,
        byte[] => DbType.Binary,
        Enum e => Infer(System.Convert.ChangeType(e, Enum.GetUnderlyingType(e.GetType()), CultureInfo.InvariantCulture)),
        _ => null,
    };

    /// <summary>A positional Npgsql parameter with this parameter's value.</summary>
    internal NpgsqlParameter ToNpgsql()
    {
        object? value = Value is null or DBNull ? DBNull.Value : Value;
        DbType? type = dbType is null or DbType.Object ? Infer(value) : dbType;
        var result = new NpgsqlParameter();
        if (type is null)
        {
            // No type known (a null value of no stated type): PostgreSQL infers it from the context.
            result.Value = value;
            return result;
        }

        result.NpgsqlDbType = type switch
        {
            DbType.Guid => NpgsqlDbType.Uuid,
            DbType.String or DbType.AnsiString or DbType.StringFixedLength or DbType.AnsiStringFixedLength or DbType.Xml => NpgsqlDbType.Text,
            DbType.Boolean => NpgsqlDbType.Boolean,
            DbType.Byte or DbType.SByte or DbType.Int16 => NpgsqlDbType.Smallint,
            DbType.Int32 or DbType.UInt16 => NpgsqlDbType.Integer,
            DbType.Int64 or DbType.UInt32 => NpgsqlDbType.Bigint,
            DbType.Decimal or DbType.Currency or DbType.VarNumeric or DbType.UInt64 => NpgsqlDbType.Numeric,
            DbType.Double => NpgsqlDbType.Double,
            DbType.Single => NpgsqlDbType.Real,
            DbType.Date => NpgsqlDbType.Date,
            DbType.Time => NpgsqlDbType.Time,
            DbType.DateTime or DbType.DateTime2 => NpgsqlDbType.Timestamp,
            DbType.DateTimeOffset => NpgsqlDbType.TimestampTz,
            DbType.Binary => NpgsqlDbType.Bytea,
            _ => throw new NotSupportedException($"DbType {type} has no PostgreSQL counterpart here."),
        };
        result.Value = value is DBNull ? value : ConvertValue(type.Value, value);
        return result;
    }

    private static object ConvertValue(DbType type, object value)
    {
        var c = CultureInfo.InvariantCulture;
        if (value is Enum) value = System.Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), c);
        switch (type)
        {
            case DbType.Guid:
                return value is string s ? Guid.Parse(s) : (Guid)value;
            case DbType.String or DbType.AnsiString or DbType.StringFixedLength or DbType.AnsiStringFixedLength or DbType.Xml:
                return value as string ?? (value is char[] chars ? new string(chars) : System.Convert.ToString(value, c) ?? "");
            case DbType.Boolean:
                return System.Convert.ToBoolean(value, c);
            case DbType.Byte or DbType.SByte or DbType.Int16:
                return System.Convert.ToInt16(value, c);
            case DbType.Int32 or DbType.UInt16:
                return System.Convert.ToInt32(value, c);
            case DbType.Int64 or DbType.UInt32:
                return System.Convert.ToInt64(value, c);
            case DbType.Decimal or DbType.Currency or DbType.VarNumeric or DbType.UInt64:
                return System.Convert.ToDecimal(value, c);
            case DbType.Double:
                return System.Convert.ToDouble(value, c);
            case DbType.Single:
                return System.Convert.ToSingle(value, c);
            case DbType.Date:
                return value is DateTimeOffset dto0 ? dto0.Date : DateTime.SpecifyKind(System.Convert.ToDateTime(value, c).Date, DateTimeKind.Unspecified);
            case DbType.Time:
                return value is DateTime t ? t.TimeOfDay : (TimeSpan)value;
            case DbType.DateTime or DbType.DateTime2:
            {
                // datetime keeps the wall-clock time; local times are stored as UTC, as every other time.
                DateTime d = value switch
                {
                    DateTimeOffset dto => dto.UtcDateTime,
                    DateTime { Kind: DateTimeKind.Local } local => local.ToUniversalTime(),
                    _ => System.Convert.ToDateTime(value, c),
                };
                return DateTime.SpecifyKind(d, DateTimeKind.Unspecified);
            }
            case DbType.DateTimeOffset:
                return value switch
                {
                    DateTimeOffset dto => dto.ToUniversalTime(),
                    DateTime { Kind: DateTimeKind.Local } local => new DateTimeOffset(local.ToUniversalTime()),
                    DateTime d => new DateTimeOffset(DateTime.SpecifyKind(d, DateTimeKind.Utc)),
                    _ => DateTimeOffset.Parse(System.Convert.ToString(value, c)!, c).ToUniversalTime(),
                };
            case DbType.Binary:
                return value;
            default:
                return value;
        }
    }
}

public sealed class SqlParameterCollection : DbParameterCollection
{
    private readonly List<SqlParameter> items = [];

    public override int Count => items.Count;
    public override object SyncRoot => ((ICollection)items).SyncRoot;

    /// <summary>
    /// A null, or a parameter already in another collection, is added here as it stands, while
    /// SqlClient throws ArgumentNullException or ArgumentException.
    /// </summary>
    public SqlParameter Add(SqlParameter value)
    {
        items.Add(value);
        return value;
    }

    public override int Add(object value)
    {
        items.Add(Cast(value));
        return items.Count - 1;
    }

    public SqlParameter AddWithValue(string parameterName, object? value) => Add(new SqlParameter(parameterName, value));

    public override void AddRange(Array values)
    {
        foreach (var value in values) Add(value);
    }

    public override void Clear() => items.Clear();
    public override bool Contains(object value) => value is SqlParameter p && items.Contains(p);
    public override bool Contains(string value) => IndexOf(value) >= 0;
    public override void CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
    public override IEnumerator GetEnumerator() => items.GetEnumerator();
    public override int IndexOf(object value) => value is SqlParameter p ? items.IndexOf(p) : -1;

    /// <summary>Names match without regard to case and with or without the '@', as in SQL Server.</summary>
    public override int IndexOf(string parameterName)
    {
        string name = BareName(parameterName);
        return items.FindIndex(p => string.Equals(BareName(p.ParameterName), name, StringComparison.OrdinalIgnoreCase));
    }

    public override void Insert(int index, object value) => items.Insert(index, Cast(value));
    public override void Remove(object value) => items.Remove(Cast(value));
    public override void RemoveAt(int index) => items.RemoveAt(index);
    public override void RemoveAt(string parameterName) => items.RemoveAt(IndexOfOrThrow(parameterName));

    protected override DbParameter GetParameter(int index) => items[index];
    protected override DbParameter GetParameter(string parameterName) => items[IndexOfOrThrow(parameterName)];
    protected override void SetParameter(int index, DbParameter value) => items[index] = Cast(value);
    protected override void SetParameter(string parameterName, DbParameter value) => items[IndexOfOrThrow(parameterName)] = Cast(value);

    internal SqlParameter? Find(string parameterName)
    {
        int index = IndexOf(parameterName);
        return index < 0 ? null : items[index];
    }

    internal static string BareName(string? name) => (name ?? "").TrimStart('@');

    private int IndexOfOrThrow(string parameterName)
    {
        int index = IndexOf(parameterName);
        return index >= 0 ? index : throw new IndexOutOfRangeException($"No parameter named '{parameterName}'.");
    }

    private static SqlParameter Cast(object value) =>
        value as SqlParameter ?? throw new InvalidCastException("The SqlParameterCollection only accepts SqlParameter objects.");
}
