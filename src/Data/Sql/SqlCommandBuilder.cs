using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace FendaVia.Em2s.Data.Sql
{
    /// <summary>
    /// Writes the text of one T-SQL command and gathers its parameters, then builds the command
    /// of a <see cref="DbProviderFactory"/>. Names are written in brackets and values as
    /// @parameters. A parameter name written again, in any letter case, with the same type and
    /// value is the same parameter; written again with another value, it gets a numbered name of
    /// its own, so one value never overwrites another.
    /// </summary>
    internal sealed class SqlCommandBuilder : IDisposable
    {
        private const string IndentText = "    ";
        private const string ParameterPrefix = "@";

        private static readonly Regex ParameterPattern = new Regex(@"(?<!@)@(\w+)", RegexOptions.CultureInvariant);

        private readonly DbProviderFactory databaseProviderFactory;
        private readonly List<SqlColumnValue> parameters;
        private StringBuilder text;
        private int indentLevel;
        private bool atLineStart;

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlCommandBuilder"/> class.
        /// </summary>
        /// <param name="databaseProviderFactory">The provider whose command and parameters are built.</param>
        public SqlCommandBuilder(DbProviderFactory databaseProviderFactory)
        {
            ValidationHelper.IsNotNull(databaseProviderFactory, nameof(databaseProviderFactory));

            this.databaseProviderFactory = databaseProviderFactory;
            this.parameters = new List<SqlColumnValue>();
            this.text = new StringBuilder();
            this.atLineStart = true;
        }

        /// <summary>
        /// Writes text as it is, after the indentation when it starts a line.
        /// </summary>
        /// <param name="value">The text to write.</param>
        public void Write(string value)
        {
            this.CheckObjectState();

            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            if (this.atLineStart)
            {
                for (int i = 0; i < this.indentLevel; i++)
                {
                    this.text.Append(IndentText);
                }

                this.atLineStart = false;
            }

            this.text.Append(value);
        }

        /// <summary>
        /// Writes an integer literal.
        /// </summary>
        /// <param name="value">The value to write.</param>
        public void Write(int value)
        {
            this.Write(value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Writes a byte literal.
        /// </summary>
        /// <param name="value">The value to write.</param>
        public void Write(byte value)
        {
            this.Write(value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Writes the keyword of a sort order (ASC).
        /// </summary>
        /// <param name="sortOrder">The sort order to write.</param>
        public void Write(SortOrder sortOrder)
        {
            this.WriteKeyword(sortOrder.ToString().ToUpperInvariant());
        }

        /// <summary>
        /// Ends the current line; the next text is written after the indentation.
        /// </summary>
        public void WriteLine()
        {
            this.CheckObjectState();

            // Spaces left after the last word of the line are dropped.
            int length = this.text.Length;
            while (length > 0 && this.text[length - 1] == ' ')
            {
                length--;
            }

            this.text.Length = length;
            this.text.AppendLine();
            this.atLineStart = true;
        }

        /// <summary>
        /// Writes text, then ends the line.
        /// </summary>
        /// <param name="value">The text to write.</param>
        public void WriteLine(string value)
        {
            this.Write(value);
            this.WriteLine();
        }

        /// <summary>
        /// Writes one space.
        /// </summary>
        public void WriteSpace()
        {
            this.Write(" ");
        }

        /// <summary>
        /// Writes a keyword, set apart from the text before and after it.
        /// </summary>
        /// <param name="keyword">The keyword, such as SELECT or IS NULL.</param>
        public void WriteKeyword(string keyword)
        {
            this.WriteSeparated(keyword);
        }

        /// <summary>
        /// Writes an operator, set apart from the text before and after it.
        /// </summary>
        /// <param name="operator">The operator, such as =, IN or AND.</param>
        public void WriteOperator(string @operator)
        {
            this.WriteSeparated(@operator);
        }

        /// <summary>
        /// Writes a column name, qualified by its table and schema when given, and followed by
        /// its alias when given: <c>[schema].[table].[name] AS [alias]</c>.
        /// </summary>
        /// <param name="name">The column name.</param>
        /// <param name="table">The table name or alias; null for none.</param>
        /// <param name="alias">The alias of the column; null for none.</param>
        /// <param name="schema">The schema of the table; null for none.</param>
        public void WriteColumn(string name, string table = null, string alias = null, string schema = null)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));

            if (!string.IsNullOrEmpty(schema))
            {
                this.Write(Quote(schema));
                this.Write(".");
            }

            if (!string.IsNullOrEmpty(table))
            {
                this.Write(Quote(table));
                this.Write(".");
            }

            this.Write(Quote(name));
            this.WriteAlias(alias);
        }

        /// <summary>
        /// Writes the separator of two items of a list.
        /// </summary>
        public void WriteColumnSeparator()
        {
            this.Write(", ");
        }

        /// <summary>
        /// Writes an opening parenthesis.
        /// </summary>
        public void WriteOpenParenthesis()
        {
            this.Write("(");
        }

        /// <summary>
        /// Writes a closing parenthesis.
        /// </summary>
        public void WriteCloseParenthesis()
        {
            this.Write(")");
        }

        /// <summary>
        /// Writes a table name, qualified by its schema when given, and followed by its alias when
        /// given: <c>[schema].[name] AS [alias]</c>.
        /// </summary>
        /// <param name="name">The table name.</param>
        /// <param name="alias">The alias of the table; null for none.</param>
        /// <param name="schema">The schema of the table; null for none.</param>
        public void WriteTable(string name, string alias = null, string schema = null)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));

            if (!string.IsNullOrEmpty(schema))
            {
                this.Write(Quote(schema));
                this.Write(".");
            }

            this.Write(Quote(name));
            this.WriteAlias(alias);
        }

        /// <summary>
        /// Writes a call of a table-valued function with its values as parameters, followed by its
        /// alias: <c>[function](@p1, @p2) AS [alias]</c>.
        /// </summary>
        /// <param name="function">The function name.</param>
        /// <param name="alias">The alias of the result; null for none.</param>
        /// <param name="parameters">The arguments, in order.</param>
        public void WriteFunctionTable(string function, string alias, params SqlColumnValue[] parameters)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(function, nameof(function));
            ValidationHelper.AllItemsAreNotNull(parameters, nameof(parameters));

            this.Write(Quote(function));
            this.WriteOpenParenthesis();
            for (int i = 0; i < parameters.Length; i++)
            {
                if (i > 0)
                {
                    this.WriteColumnSeparator();
                }

                this.WriteParameter(parameters[i].Name, parameters[i].Type, parameters[i].Value, parameters[i].Precision, parameters[i].Scale);
            }

            this.WriteCloseParenthesis();
            this.WriteAlias(alias);
        }

        /// <summary>
        /// Writes a parameter and adds it to the command. A name already written with the same
        /// type and value, whatever its letter case, is the same parameter.
        /// </summary>
        /// <param name="name">The parameter name, without '@'.</param>
        /// <param name="type">The database type of the value.</param>
        /// <param name="value">The value; null for NULL.</param>
        /// <param name="precision">The precision of a decimal value; 0 when none applies.</param>
        /// <param name="scale">The scale of a decimal value; 0 when none applies.</param>
        public void WriteParameter(string name, DbType type, object value, byte precision = 0, byte scale = 0)
        {
            this.CheckObjectState();

            string parameterName = this.AddParameter(new SqlColumnValue(name, type, value, precision, scale));
            this.Write(ParameterPrefix + parameterName);
        }

        /// <summary>
        /// Writes the text of another command, line by line at the current indentation, and adds
        /// its parameters; a parameter whose name is taken by another value is renamed in the
        /// copied text.
        /// </summary>
        /// <param name="command">The command to copy.</param>
        public void WriteCommand(DbCommand command)
        {
            ValidationHelper.IsNotNull(command, nameof(command));
            this.CheckObjectState();

            var renamed = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (DbParameter parameter in command.Parameters)
            {
                string name = parameter.ParameterName.TrimStart('@');
                object value = parameter.Value is DBNull ? null : parameter.Value;
                string parameterName = this.AddParameter(new SqlColumnValue(name, parameter.DbType, value, parameter.Precision, parameter.Scale));
                if (!string.Equals(parameterName, name, StringComparison.OrdinalIgnoreCase))
                {
                    renamed[name] = parameterName;
                }
            }

            string commandText = command.CommandText ?? string.Empty;
            if (renamed.Count > 0)
            {
                // All names are replaced in one pass, so a new name is never renamed again.
                commandText = ParameterPattern.Replace(
                    commandText,
                    match => renamed.TryGetValue(match.Groups[1].Value, out string newName) ? ParameterPrefix + newName : match.Value);
            }

            string[] lines = commandText.Replace("\r\n", "\n").Split('\n');
            int count = lines.Length;
            while (count > 0 && string.IsNullOrWhiteSpace(lines[count - 1]))
            {
                count--;
            }

            for (int i = 0; i < count; i++)
            {
                this.Write(lines[i]);
                this.WriteLine();
            }
        }

        /// <summary>
        /// Indents the lines that follow by one more level.
        /// </summary>
        public void Indent()
        {
            this.indentLevel++;
        }

        /// <summary>
        /// Indents the lines that follow by one level less, down to none.
        /// </summary>
        public void Unindent()
        {
            if (this.indentLevel > 0)
            {
                this.indentLevel--;
            }
        }

        /// <summary>
        /// Builds a command of the provider with the text written so far and its parameters. The
        /// command belongs to the caller, and stays valid after this builder is disposed.
        /// </summary>
        /// <returns>A new command, with no connection.</returns>
        public DbCommand Build()
        {
            this.CheckObjectState();

            DbCommand command = this.databaseProviderFactory.CreateCommand();
            command.CommandText = this.text.ToString();

            foreach (SqlColumnValue value in this.parameters)
            {
                DbParameter parameter = this.databaseProviderFactory.CreateParameter();
                parameter.ParameterName = ParameterPrefix + value.Name;
                parameter.DbType = value.Type;
                parameter.Value = value.Value ?? DBNull.Value;
                if (value.Precision != 0)
                {
                    parameter.Precision = value.Precision;
                }

                if (value.Scale != 0)
                {
                    parameter.Scale = value.Scale;
                }

                command.Parameters.Add(parameter);
            }

            return command;
        }

        /// <summary>
        /// Releases the text and the parameters; the builder can no longer be used.
        /// </summary>
        public void Dispose()
        {
            this.text = null;
            this.parameters.Clear();
        }

        private static string Quote(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        private static bool HaveSameValue(SqlColumnValue value, SqlColumnValue otherValue)
        {
            return value.Type == otherValue.Type
                && value.Precision == otherValue.Precision
                && value.Scale == otherValue.Scale
                && Equals(value.Value is DBNull ? null : value.Value, otherValue.Value is DBNull ? null : otherValue.Value);
        }

        /// <summary>
        /// Adds a parameter unless one with the same name (in any letter case) and value exists,
        /// and returns the name under which the value is found.
        /// </summary>
        private string AddParameter(SqlColumnValue value)
        {
            string name = value.Name;
            for (int number = 1; ; number++)
            {
                SqlColumnValue existing = this.parameters.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                if (existing == null)
                {
                    this.parameters.Add(name == value.Name ? value : new SqlColumnValue(name, value.Type, value.Value, value.Precision, value.Scale));
                    return name;
                }

                if (HaveSameValue(existing, value))
                {
                    return existing.Name;
                }

                name = value.Name + number.ToString(CultureInfo.InvariantCulture);
            }
        }

        private void WriteAlias(string alias)
        {
            if (!string.IsNullOrEmpty(alias))
            {
                this.WriteKeyword("AS");
                this.Write(Quote(alias));
            }
        }

        /// <summary>
        /// Writes a word with a space before it (unless a line, a space or a parenthesis comes
        /// before it) and a space after it.
        /// </summary>
        private void WriteSeparated(string word)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(word, nameof(word));
            this.CheckObjectState();

            if (!this.atLineStart && this.text.Length > 0)
            {
                char last = this.text[this.text.Length - 1];
                if (!char.IsWhiteSpace(last) && last != '(')
                {
                    this.text.Append(' ');
                }
            }

            this.Write(word);
            this.text.Append(' ');
        }

        private void CheckObjectState()
        {
            if (this.text == null)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }
    }
}
