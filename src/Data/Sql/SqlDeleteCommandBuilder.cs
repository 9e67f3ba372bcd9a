using System.Collections.ObjectModel;
using System.Data.Common;
using FendaVia.Em2s.Collections;

namespace FendaVia.Em2s.Data.Sql
{
    /// <summary>
    /// Builds <c>DELETE FROM [table] WHERE …</c>; a null WHERE value is tested with IS NULL.
    /// </summary>
    internal sealed class SqlDeleteCommandBuilder
    {
        private readonly string tableName;

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlDeleteCommandBuilder"/> class.
        /// </summary>
        /// <param name="tableName">The table to delete from.</param>
        public SqlDeleteCommandBuilder(string tableName)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(tableName, nameof(tableName));

            this.tableName = tableName;
            this.Where = new NonNullItemCollection<SqlColumnValue>();
        }

        /// <summary>
        /// Gets the values the deleted rows have, joined by AND.
        /// </summary>
        public Collection<SqlColumnValue> Where { get; }

        /// <summary>
        /// Builds the delete command.
        /// </summary>
        /// <param name="databaseProviderFactory">The provider whose command is built.</param>
        /// <returns>A new command, with no connection.</returns>
        public DbCommand Build(DbProviderFactory databaseProviderFactory)
        {
            ValidationHelper.IsNotNull(databaseProviderFactory, nameof(databaseProviderFactory));

            using (var builder = new SqlCommandBuilder(databaseProviderFactory))
            {
                builder.WriteKeyword("DELETE FROM");
                builder.WriteTable(this.tableName);
                builder.WriteLine();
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
