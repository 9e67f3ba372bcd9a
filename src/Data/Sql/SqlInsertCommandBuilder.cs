using System.Collections.ObjectModel;
using System.Data.Common;
using FendaVia.Em2s.Collections;

namespace FendaVia.Em2s.Data.Sql
{
    /// <summary>
    /// Builds <c>INSERT INTO [table] (columns) VALUES (@parameters)</c>, one parameter per value,
    /// named after its column.
    /// </summary>
    internal sealed class SqlInsertCommandBuilder
    {
        private readonly string tableName;

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlInsertCommandBuilder"/> class.
        /// </summary>
        /// <param name="tableName">The table to insert into.</param>
        public SqlInsertCommandBuilder(string tableName)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(tableName, nameof(tableName));

            this.tableName = tableName;
            this.Values = new NonNullItemCollection<SqlColumnValue>();
        }

        /// <summary>
        /// Gets the values of the inserted row, in column order.
        /// </summary>
        public Collection<SqlColumnValue> Values { get; }

        /// <summary>
        /// Builds the insert command.
        /// </summary>
        /// <param name="databaseProviderFactory">The provider whose command is built.</param>
        /// <param name="outputInserted">Whether the command returns a column of the inserted row (OUTPUT INSERTED).</param>
        /// <param name="outputColumn">The column returned when <paramref name="outputInserted"/> is true.</param>
        /// <returns>A new command, with no connection.</returns>
        public DbCommand Build(DbProviderFactory databaseProviderFactory, bool outputInserted, string outputColumn)
        {
            ValidationHelper.IsNotNull(databaseProviderFactory, nameof(databaseProviderFactory));
            ValidationHelper.IsGreaterThan(this.Values.Count, 0, nameof(this.Values));
            if (outputInserted)
            {
                ValidationHelper.IsNotNullOrWhiteSpace(outputColumn, nameof(outputColumn));
            }

            using (var builder = new SqlCommandBuilder(databaseProviderFactory))
            {
                builder.WriteKeyword("INSERT INTO");
                builder.WriteTable(this.tableName);
                builder.WriteLine();
                builder.Indent();
                builder.WriteOpenParenthesis();
                for (int i = 0; i < this.Values.Count; i++)
                {
                    if (i > 0)
                    {
                        builder.WriteColumnSeparator();
                    }

                    builder.WriteColumn(this.Values[i].Name);
                }

                builder.WriteCloseParenthesis();
                builder.WriteLine();
                builder.Unindent();

                if (outputInserted)
                {
                    builder.WriteKeyword("OUTPUT");
                    builder.Write("INSERTED.");
                    builder.WriteColumn(outputColumn);
                    builder.WriteLine();
                }

                builder.WriteKeyword("VALUES");
                builder.WriteLine();
                builder.Indent();
                builder.WriteOpenParenthesis();
                for (int i = 0; i < this.Values.Count; i++)
                {
                    if (i > 0)
                    {
                        builder.WriteColumnSeparator();
                    }

                    SqlColumnValue value = this.Values[i];
                    builder.WriteParameter(value.Name, value.Type, value.Value, value.Precision, value.Scale);
                }

                builder.WriteCloseParenthesis();
                builder.WriteLine();
                builder.Unindent();

                return builder.Build();
            }
        }
    }
}
