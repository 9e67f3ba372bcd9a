using System.Data;

namespace FendaVia.Em2s.Data.Sql
{
    /// <summary>
    /// A column and the value written to it or compared with it. The name is also the name of the
    /// parameter that carries the value; a null value is written as NULL, and compared with
    /// <c>IS NULL</c> in a WHERE clause.
    /// </summary>
    internal sealed class SqlColumnValue
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SqlColumnValue"/> class with no precision
        /// and no scale.
        /// </summary>
        /// <param name="name">The column name, also the parameter name.</param>
        /// <param name="type">The database type of the value.</param>
        /// <param name="value">The value; null for NULL.</param>
        public SqlColumnValue(string name, DbType type, object value)
            : this(name, type, value, 0, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlColumnValue"/> class.
        /// </summary>
        /// <param name="name">The column name, also the parameter name.</param>
        /// <param name="type">The database type of the value.</param>
        /// <param name="value">The value; null for NULL.</param>
        /// <param name="precision">The precision of a decimal value; 0 when none applies.</param>
        /// <param name="scale">The scale of a decimal value; 0 when none applies.</param>
        public SqlColumnValue(string name, DbType type, object value, byte precision, byte scale)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));

            this.Name = name;
            this.Type = type;
            this.Value = value;
            this.Precision = precision;
            this.Scale = scale;
        }

        /// <summary>
        /// Gets the column name, which is also the parameter name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the database type of the value.
        /// </summary>
        public DbType Type { get; }

        /// <summary>
        /// Gets the value; null stands for NULL.
        /// </summary>
        public object Value { get; }

        /// <summary>
        /// Gets the precision of a decimal value, 0 when none applies.
        /// </summary>
        public byte Precision { get; }

        /// <summary>
        /// Gets the scale of a decimal value, 0 when none applies.
        /// </summary>
        public byte Scale { get; }
    }
}
