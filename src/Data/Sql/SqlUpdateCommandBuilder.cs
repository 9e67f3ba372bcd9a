using System.Collections.ObjectModel;
using System.Data.Common;
using FendaVia.Em2s.Collections;

namespace FendaVia.Em2s.Data.Sql
{
    /// <summary>
    /// Builds <c>UPDATE [table] SET [column] = @column, … WHERE …</c>; a null WHERE value is
    /// tested with IS NULL.
    /// </summary>
    internal sealed class SqlUpdateCommandBuilder
    {
        private readonly string tableName;

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlUpdateCommandBuilder"/> class.
        /// </summary>
        /// <param name="tableName">The table to update.</param>
        public SqlUpdateCommandBuilder(string tableName)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(tableName, nameof(tableName));

            this.tableName = tableName;
            this.Values = new NonNullItemCollection<SqlColumnValue>();
            this.Where = new NonNullItemCollection<SqlColumnValue>();
        }

        /// <summary>
        /// Gets the values written.
        /// </summary>
        public Collection<SqlColumnValue> Values { get; }

        /// <summary>
        /// Gets the values the updated rows have, joined by AND.
        /// </summary>
        public Collection<SqlColumnValue> Where { get; }

        /// <summary>
        /// Builds the update command.
        /// </summary>
        /// <param name="databaseProviderFactory">The provider whose command is built.</param>
        /// <returns>A new command, with no connection.</returns>
        public DbCommand Build(DbProviderFactory databaseProviderFactory)
        {
            ValidationHelper.IsNotNull(databaseProviderFactory, nameof(databaseProviderFactory));
            ValidationHelper.IsGreaterThan(this.Values.Count, 0, nameof(this.Values));

            using (var builder = new SqlCommandBuilder(databaseProviderFactory))
            {
                builder.WriteKeyword("UPDATE");
                builder.WriteTable(this.tableName);
                builder.WriteLine();
                builder.WriteKeyword("SET");
                builder.WriteLine();
                builder.Indent();
                for (int i = 0; i < this.Values.Count; i++)
                {
                    if (i > 0)
                    {
                        builder.WriteColumnSeparator();
                        builder.WriteLine();
                    }

                    SqlColumnValue value = this.Values[i];
                    builder.WriteColumn(value.Name);
                    builder.WriteOperator("=");
                    builder.WriteParameter(value.Name, value.Type, value.Value, value.Precision, value.Scale);
                }

                builder.WriteLine();
                builder.Unindent();

                if (this.Where.Count > 0)
                {
                    builder.WriteKeyword("WHERE");
                    SqlCommandBuilderHelper.WriteConditions(builder, null, this.Where);
                    builder.WriteLine();
                }

                return builder.Build();
            }
        }
    }
}
