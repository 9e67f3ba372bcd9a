using System.Collections.Generic;

namespace FendaVia.Em2s.Data.Sql
{
    /// <summary>
    /// Writes the T-SQL pieces that the persistence commands compose into one batch: the
    /// existence test of an <c>IF NOT EXISTS … BEGIN … END ELSE BEGIN … END</c> block, the copy of
    /// a row into another table, and the conditions of a WHERE clause.
    /// </summary>
    internal static class SqlCommandBuilderHelper
    {
        /// <summary>
        /// Writes <c>IF NOT EXISTS (SELECT 1 FROM [table] WHERE …)</c> and a new line, and leaves
        /// one level of indentation open for the block that follows; the caller closes it.
        /// </summary>
        /// <param name="builder">The builder to write to.</param>
        /// <param name="tableName">The table in which a row is looked for.</param>
        /// <param name="where">The values the row has; a null value is tested with IS NULL.</param>
        public static void GenerateIfNotExists(SqlCommandBuilder builder, string tableName, params SqlColumnValue[] where)
        {
            ValidationHelper.IsNotNull(builder, nameof(builder));
            ValidationHelper.IsNotNullOrWhiteSpace(tableName, nameof(tableName));
            ValidationHelper.AllItemsAreNotNull(where, nameof(where));

            builder.WriteKeyword("IF NOT EXISTS");
            builder.WriteLine();
            builder.Indent();
            builder.WriteOpenParenthesis();
            builder.WriteKeyword("SELECT");
            builder.Write(1);
            builder.WriteKeyword("FROM");
            builder.WriteTable(tableName);
            if (where.Length > 0)
            {
                builder.WriteKeyword("WHERE");
                WriteConditions(builder, null, where);
            }

            builder.WriteCloseParenthesis();
            builder.WriteLine();
        }

        /// <summary>
        /// Writes <c>INSERT INTO [target] (columns) SELECT … FROM [source] WHERE …</c>: a copy of
        /// the source rows that have the given values, in which each column takes the value given
        /// for it as a parameter, else the source column that <paramref name="lookUps"/> names for
        /// it, else the source column of the same name.
        /// </summary>
        /// <param name="builder">The builder to write to.</param>
        /// <param name="sourceTableName">The table the rows are copied from.</param>
        /// <param name="targetTableName">The table the rows are copied into.</param>
        /// <param name="columns">The columns of the target table to fill.</param>
        /// <param name="lookUps">The source column of a target column whose name differs; null for none.</param>
        /// <param name="valueParameters">The values given for target columns, by column name; null for none.</param>
        /// <param name="where">The values the source rows have; a null value is tested with IS NULL.</param>
        public static void GenerateInsertInto(
            SqlCommandBuilder builder,
            string sourceTableName,
            string targetTableName,
            string[] columns,
            IDictionary<string, string> lookUps,
            Dictionary<string, SqlColumnValue> valueParameters,
            params SqlColumnValue[] where)
        {
            ValidationHelper.IsNotNull(builder, nameof(builder));
            ValidationHelper.IsNotNullOrWhiteSpace(sourceTableName, nameof(sourceTableName));
            ValidationHelper.IsNotNullOrWhiteSpace(targetTableName, nameof(targetTableName));
            ValidationHelper.AllItemsAreNotNull(columns, nameof(columns));
            ValidationHelper.IsGreaterThan(columns.Length, 0, nameof(columns));
            ValidationHelper.AllItemsAreNotNull(where ?? [], nameof(where));

            builder.WriteKeyword("INSERT INTO");
            builder.WriteTable(targetTableName);
            builder.WriteLine();
            builder.Indent();
            builder.WriteOpenParenthesis();
            for (int i = 0; i < columns.Length; i++)
            {
                if (i > 0)
                {
                    builder.WriteColumnSeparator();
                }

                builder.WriteColumn(columns[i]);
            }

            builder.WriteCloseParenthesis();
            builder.WriteLine();
            builder.Unindent();

            builder.WriteKeyword("SELECT");
            builder.WriteLine();
            builder.Indent();
            for (int i = 0; i < columns.Length; i++)
            {
                if (i > 0)
                {
                    builder.WriteColumnSeparator();
                    builder.WriteLine();
                }

                if (valueParameters != null && valueParameters.TryGetValue(columns[i], out SqlColumnValue value))
                {
                    builder.WriteParameter(value.Name, value.Type, value.Value, value.Precision, value.Scale);
                }
                else if (lookUps != null && lookUps.TryGetValue(columns[i], out string sourceColumn))
                {
                    builder.WriteColumn(sourceColumn, sourceTableName);
                }
                else
                {
                    builder.WriteColumn(columns[i], sourceTableName);
                }
            }

            builder.WriteLine();
            builder.Unindent();

            builder.WriteKeyword("FROM");
            builder.WriteTable(sourceTableName);
            if (where != null && where.Length > 0)
            {
                builder.WriteLine();
                builder.WriteKeyword("WHERE");
                WriteConditions(builder, sourceTableName, where);
            }
        }

        /// <summary>
        /// Writes <c>[column] = @column</c> for each value, or <c>[column] IS NULL</c> for a null
        /// value, joined by AND.
        /// </summary>
        /// <param name="builder">The builder to write to.</param>
        /// <param name="tableName">The table that qualifies the columns; null for none.</param>
        /// <param name="values">The values compared.</param>
        internal static void WriteConditions(SqlCommandBuilder builder, string tableName, IEnumerable<SqlColumnValue> values)
        {
            bool first = true;
            foreach (SqlColumnValue value in values)
            {
                if (!first)
                {
                    builder.WriteOperator("AND");
                }

                first = false;
                builder.WriteColumn(value.Name, tableName);
                if (value.Value == null || value.Value is System.DBNull)
                {
                    builder.WriteKeyword("IS NULL");
                }
                else
                {
                    builder.WriteOperator("=");
                    builder.WriteParameter(value.Name, value.Type, value.Value, value.Precision, value.Scale);
                }
            }
        }
    }
}
