// Stand-in for Microsoft.Data.SqlClient over PostgreSQL: the T-SQL to PostgreSQL translation.
//
// The text that the main project writes in T-SQL is cut into tokens and then into units: plain
// statements and `IF cond BEGIN … END ELSE BEGIN … END` blocks, which SqlCommand runs on the client
// side (the test first, then the chosen branch). Each plain statement is rewritten for PostgreSQL:
//   [Name] and "Name" -> "name" (the schema in src/Data/Sql is all lower case, so the bare names that
//     the raw SQL writes, which PostgreSQL folds to lower case, resolve too); a `dbo.` qualifier is
//     dropped; N'…' -> '…';
//   @name -> $n (positional Npgsql parameters, matched to the command's parameters by name without
//     regard to case, as SQL Server does; a name used twice is one parameter);
//   a statement that starts with WITH -> WITH RECURSIVE (T-SQL has no RECURSIVE keyword);
//   ORDER BY items get NULLS FIRST (ascending) or NULLS LAST (descending), SQL Server's order;
//   LIKE -> ILIKE (SQL Server's default collation ignores case);
//   SELECT TOP (n) -> LIMIT n; OUTPUT INSERTED.x / DELETED.x -> RETURNING x;
//   SET NOCOUNT ON (and other session options) dropped; ISNULL -> COALESCE; GETUTCDATE()/SYSUTCDATETIME() -> now() in UTC; GETDATE()/SYSDATETIME() ->
//     LOCALTIMESTAMP; SYSDATETIMEOFFSET() -> now(); SCOPE_IDENTITY()/@@IDENTITY -> lastval();
//     NEWID() -> gen_random_uuid().
// Bit columns compared with 0/1 or with int parameters, and `+` on strings, are handled in the
// schema (operators boolean = integer and text + text, see src/Data/Sql/01-tables.sql).
using System.Globalization;
using System.Text;

namespace Microsoft.Data.SqlClient;

internal enum TokenKind { Space, Comment, String, Word, Quoted, Parameter, Number, Symbol, Raw }

internal sealed class Token(TokenKind kind, string text, string value)
{
    public TokenKind Kind { get; } = kind;
    /// <summary>The text as written (N'' already dropped for strings).</summary>
    public string Text { get; } = text;
    /// <summary>Identifier name for words and quoted names, parameter name without '@'.</summary>
    public string Value { get; } = value;

    public bool IsSignificant => Kind is not (TokenKind.Space or TokenKind.Comment);
    public bool Is(string word) => Kind == TokenKind.Word && string.Equals(Value, word, StringComparison.OrdinalIgnoreCase);
    public bool IsSymbol(string symbol) => Kind == TokenKind.Symbol && Text == symbol;
    public static Token Raw(string text) => new(TokenKind.Raw, text, text);
}

internal abstract class Unit;

/// <summary>One plain statement, in T-SQL tokens.</summary>
internal sealed class StatementUnit(List<Token> tokens) : Unit
{
    public List<Token> Tokens { get; } = tokens;
}

/// <summary>IF condition, then-units, else-units.</summary>
internal sealed class IfUnit(List<Token> condition, List<Unit> then, List<Unit> @else) : Unit
{
    public List<Token> Condition { get; } = condition;
    public List<Unit> Then { get; } = then;
    public List<Unit> Else { get; } = @else;
}

/// <summary>A statement ready for Npgsql: PostgreSQL text with $1..$n and the parameters in order.</summary>
internal sealed class PgStatement(string sql, List<SqlParameter> parameters)
{
    public string Sql { get; } = sql;
    public List<SqlParameter> Parameters { get; } = parameters;
}

internal static class TSqlTranslator
{
    // Keywords that start a new statement when T-SQL leaves out the ';'.
    private static readonly HashSet<string> StatementStarts = new(StringComparer.OrdinalIgnoreCase)
        { "INSERT", "UPDATE", "DELETE", "MERGE", "IF", "DECLARE", "BEGIN" };

    // Words after which a statement-start keyword still belongs to the statement.
    private static readonly HashSet<string> ContinuingWords = new(StringComparer.OrdinalIgnoreCase)
        { "THEN", "ON", "FOR", "NOT", "OR", "TABLE", "VIEW", "INDEX", "SCHEMA", "FUNCTION", "PROCEDURE", "PROC", "TRIGGER", "TYPE", "SEQUENCE", "DATABASE", "COLUMN", "CONSTRAINT" };

    // Words that end an ORDER BY list.
    private static readonly HashSet<string> OrderByEnds = new(StringComparer.OrdinalIgnoreCase)
        { "OFFSET", "FETCH", "FOR", "LIMIT", "UNION", "EXCEPT", "INTERSECT", "OPTION", "RETURNING" };

    // ---------------------------------------------------------------- tokens

    public static List<Token> Tokenize(string text)
    {
        var tokens = new List<Token>();
        int i = 0, n = text.Length;
        while (i < n)
        {
            char c = text[i];
            char next = i + 1 < n ? text[i + 1] : '\0';
            int start = i;
            if (char.IsWhiteSpace(c))
            {
                while (i < n && char.IsWhiteSpace(text[i])) i++;
                tokens.Add(new(TokenKind.Space, text[start..i], ""));
            }
            else if (c == '-' && next == '-')
            {
                while (i < n && text[i] != '\n') i++;
                tokens.Add(new(TokenKind.Comment, text[start..i], ""));
            }
            else if (c == '/' && next == '*')
            {
                int end = text.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = end < 0 ? n : end + 2;
                tokens.Add(new(TokenKind.Comment, text[start..i], ""));
            }
            else if ((c == 'N' || c == 'n') && next == '\'')
            {
                i = ScanQuoted(text, i + 1, '\'');
                tokens.Add(new(TokenKind.String, text[(start + 1)..i], ""));
            }
            else if (c == '\'')
            {
                i = ScanQuoted(text, i, '\'');
                tokens.Add(new(TokenKind.String, text[start..i], ""));
            }
            else if (c == '[')
            {
                i = ScanQuoted(text, i, ']');
                tokens.Add(new(TokenKind.Quoted, text[start..i], text[(start + 1)..(i - 1)].Replace("]]", "]")));
            }
            else if (c == '"')
            {
                i = ScanQuoted(text, i, '"');
                tokens.Add(new(TokenKind.Quoted, text[start..i], text[(start + 1)..(i - 1)].Replace("\"\"", "\"")));
            }
            else if (c == '@' && next == '@')
            {
                i += 2;
                while (i < n && IsWordChar(text[i])) i++;
                // Only @@IDENTITY is translated later in Render, so other @@ names such as
                // @@ROWCOUNT reach PostgreSQL as written, unlike SQL Server, which evaluates them.
                tokens.Add(new(TokenKind.Word, text[start..i], text[start..i]));
            }
            else if (c == '@')
            {
                i++;
                while (i < n && IsWordChar(text[i])) i++;
                tokens.Add(new(TokenKind.Parameter, text[start..i], text[(start + 1)..i]));
            }
            else if (char.IsLetter(c) || c == '_' || c == '#')
            {
                while (i < n && IsWordChar(text[i])) i++;
                tokens.Add(new(TokenKind.Word, text[start..i], text[start..i]));
            }
            else if (char.IsDigit(c) || (c == '.' && char.IsDigit(next)))
            {
                while (i < n && (char.IsDigit(text[i]) || text[i] == '.')) i++;
                if (i < n && (text[i] == 'e' || text[i] == 'E'))
                {
                    i++;
                    if (i < n && (text[i] == '+' || text[i] == '-')) i++;
                    while (i < n && char.IsDigit(text[i])) i++;
                }
                tokens.Add(new(TokenKind.Number, text[start..i], ""));
            }
            else
            {
                string two = i + 1 < n ? text.Substring(i, 2) : "";
                i += two is "<>" or "<=" or ">=" or "!=" or "!<" or "!>" or "||" or "::" ? 2 : 1;
                tokens.Add(new(TokenKind.Symbol, text[start..i], text[start..i]));
            }
        }
        return tokens;
    }

    private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c is '_' or '#' or '$' or '@';

    private static int ScanQuoted(string text, int i, char close)
    {
        i++;
        while (i < text.Length)
        {
            if (text[i] == close)
            {
                if (i + 1 < text.Length && text[i + 1] == close) { i += 2; continue; }
                return i + 1;
            }
            i++;
        }
        // Errors in the SQL text surface here as InvalidOperationException before anything is
        // sent, where SQL Server reports them as a SqlException.
        throw new InvalidOperationException("Unclosed quotation mark in the SQL text.");
    }

    // ---------------------------------------------------------------- units

    public static List<Unit> Parse(string text)
    {
        var tokens = Tokenize(text);
        int pos = 0;
        var units = ParseUnits(tokens, ref pos, untilEnd: false);
        return units;
    }

    private static int SkipInsignificant(List<Token> tokens, int pos)
    {
        while (pos < tokens.Count && !tokens[pos].IsSignificant) pos++;
        return pos;
    }

    private static Token? NextSignificant(List<Token> tokens, int pos)
    {
        pos = SkipInsignificant(tokens, pos);
        return pos < tokens.Count ? tokens[pos] : null;
    }

    private static bool IsBlockBegin(List<Token> tokens, int pos)
    {
        if (!tokens[pos].Is("BEGIN")) return false;
        var next = NextSignificant(tokens, pos + 1);
        // BEGIN TRY and BEGIN CATCH are not taken as blocks, so no T-SQL error handling takes
        // place, and BEGIN TRY, END TRY and the like each become a statement of their own.
        return next is null || !(next.Is("TRAN") || next.Is("TRANSACTION") || next.Is("TRY") || next.Is("CATCH"));
    }

    private static List<Unit> ParseUnits(List<Token> tokens, ref int pos, bool untilEnd)
    {
        var units = new List<Unit>();
        while (true)
        {
            while (pos < tokens.Count && (!tokens[pos].IsSignificant || tokens[pos].IsSymbol(";"))) pos++;
            if (pos >= tokens.Count)
            {
                if (untilEnd) throw new InvalidOperationException("BEGIN without END in the SQL text.");
                return units;
            }
            var t = tokens[pos];
            if (untilEnd && t.Is("END"))
            {
                pos++;
                return units;
            }
            if (t.Is("ELSE")) throw new InvalidOperationException("ELSE without IF in the SQL text.");
            if (IsBlockBegin(tokens, pos))
            {
                pos++;
                units.AddRange(ParseUnits(tokens, ref pos, untilEnd: true));
            }
            else if (t.Is("IF"))
            {
                units.Add(ParseIf(tokens, ref pos));
            }
            else
            {
                var statement = ParseStatement(tokens, ref pos);
                if (!IsSessionOption(statement)) units.Add(statement);
            }
        }
    }

    /// <summary>SET NOCOUNT ON and the like: SQL Server session options, dropped.</summary>
    private static bool IsSessionOption(StatementUnit statement)
    {
        var words = statement.Tokens.Where(t => t.IsSignificant).Take(2).ToList();
        return words.Count == 2 && words[0].Is("SET") && words[1].Kind == TokenKind.Word
            && words[1].Value.ToUpperInvariant() is "NOCOUNT" or "XACT_ABORT" or "ANSI_NULLS" or "QUOTED_IDENTIFIER" or "ARITHABORT" or "ANSI_WARNINGS";
    }

    private static List<Unit> ParseBranch(List<Token> tokens, ref int pos)
    {
        pos = SkipInsignificant(tokens, pos);
        if (pos >= tokens.Count) throw new InvalidOperationException("IF or ELSE without a statement in the SQL text.");
        if (IsBlockBegin(tokens, pos))
        {
            pos++;
            return ParseUnits(tokens, ref pos, untilEnd: true);
        }
        if (tokens[pos].Is("IF")) return [ParseIf(tokens, ref pos)];
        return [ParseStatement(tokens, ref pos)];
    }

    private static IfUnit ParseIf(List<Token> tokens, ref int pos)
    {
        pos++; // IF
        var condition = new List<Token>();
        int depth = 0;
        while (pos < tokens.Count)
        {
            var t = tokens[pos];
            if (depth == 0 && condition.Any(x => x.IsSignificant)
                && (t.Is("BEGIN") || (t.Kind == TokenKind.Word && (StatementStarts.Contains(t.Value) || t.Is("SELECT") || t.Is("WITH") || t.Is("SET") || t.Is("RETURN")))))
                break;
            if (t.IsSymbol("(")) depth++;
            else if (t.IsSymbol(")")) depth--;
            condition.Add(t);
            pos++;
        }
        var then = ParseBranch(tokens, ref pos);
        var @else = new List<Unit>();
        int look = pos;
        while (look < tokens.Count && (!tokens[look].IsSignificant || tokens[look].IsSymbol(";"))) look++;
        if (look < tokens.Count && tokens[look].Is("ELSE"))
        {
            pos = look + 1;
            @else = ParseBranch(tokens, ref pos);
        }
        return new IfUnit(condition, then, @else);
    }

    private static StatementUnit ParseStatement(List<Token> tokens, ref int pos)
    {
        var statement = new List<Token>();
        int depth = 0, caseDepth = 0;
        Token? first = null, previous = null;
        bool sawValues = false;
        while (pos < tokens.Count)
        {
            var t = tokens[pos];
            if (t.IsSignificant && depth == 0 && first is not null)
            {
                if (t.IsSymbol(";")) { pos++; break; }
                if (caseDepth == 0 && (t.Is("ELSE") || t.Is("END"))) break;
                // ON DELETE, FOR UPDATE, THEN INSERT (MERGE), DROP TABLE IF EXISTS … stay in the statement.
                bool previousAllows = previous is not null && previous.Kind == TokenKind.Word && ContinuingWords.Contains(previous.Value);
                if (t.Kind == TokenKind.Word && StatementStarts.Contains(t.Value) && !previousAllows) break;
                if (t.Is("SELECT") && (first.Is("UPDATE") || first.Is("DELETE") || (first.Is("INSERT") && sawValues))) break;
            }
            if (t.IsSymbol("(")) depth++;
            else if (t.IsSymbol(")")) depth--;
            else if (t.Is("CASE")) caseDepth++;
            else if (t.Is("END") && caseDepth > 0) caseDepth--;
            else if (t.Is("VALUES") && depth == 0) sawValues = true;
            if (t.IsSignificant)
            {
                first ??= t;
                previous = t;
            }
            statement.Add(t);
            pos++;
        }
        return new StatementUnit(statement);
    }

    // ---------------------------------------------------------------- translation

    /// <summary>Translates one plain statement.</summary>
    public static PgStatement Translate(List<Token> tokens, SqlParameterCollection parameters, IDictionary<string, string> names)
    {
        var list = tokens.ToList();
        AddRecursive(list);
        list = AddNullsOrder(list);
        list = MoveTop(list);
        list = MoveOutput(list);
        return Render(list, parameters, names);
    }

    /// <summary>Translates an IF condition into a SELECT that returns a boolean.</summary>
    public static PgStatement TranslateCondition(List<Token> condition, SqlParameterCollection parameters, IDictionary<string, string> names)
    {
        var list = new List<Token> { Token.Raw("SELECT ") };
        list.AddRange(condition);
        return Render(AddNullsOrder(list), parameters, names);
    }

    /// <summary>CommandType.StoredProcedure: `[schema].[Name]` -> SELECT * FROM "schema"."name"(p => $1, …).</summary>
    public static PgStatement TranslateProcedureCall(string procedure, SqlParameterCollection parameters, IDictionary<string, string> names)
    {
        var list = new List<Token> { Token.Raw("SELECT * FROM ") };
        list.AddRange(Tokenize(procedure.Trim()).Where(t => t.IsSignificant));
        list.Add(Token.Raw("("));
        bool firstArgument = true;
        foreach (SqlParameter p in parameters)
        {
            if (p.Direction == System.Data.ParameterDirection.ReturnValue) continue;
            string name = SqlParameterCollection.BareName(p.ParameterName);
            if (!firstArgument) list.Add(Token.Raw(", "));
            firstArgument = false;
            list.Add(Token.Raw(QuoteName(name) + " => "));
            list.Add(new Token(TokenKind.Parameter, "@" + name, name));
        }
        list.Add(Token.Raw(")"));
        return Render(list, parameters, names);
    }

    private static string QuoteName(string name) => "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";

    private static void AddRecursive(List<Token> list)
    {
        int i = SkipInsignificant(list, 0);
        if (i < list.Count && list[i].Is("WITH"))
        {
            var next = NextSignificant(list, i + 1);
            if (next is not null && !next.Is("RECURSIVE")) list.Insert(i + 1, Token.Raw(" RECURSIVE"));
        }
    }

    /// <summary>SELECT [DISTINCT] TOP (n) … at the statement's level -> … LIMIT n.</summary>
    private static List<Token> MoveTop(List<Token> list)
    {
        int depth = 0;
        for (int i = 0; i < list.Count; i++)
        {
            var t = list[i];
            if (t.IsSymbol("(")) depth++;
            else if (t.IsSymbol(")")) depth--;
            if (depth != 0 || !t.Is("SELECT")) continue;
            int j = SkipInsignificant(list, i + 1);
            if (j < list.Count && (list[j].Is("DISTINCT") || list[j].Is("ALL"))) j = SkipInsignificant(list, j + 1);
            // Only the first SELECT at the statement's level is looked at, so a TOP in a later
            // part of a UNION is left as written, which SQL Server would apply and PostgreSQL does
            // not accept.
            if (j >= list.Count || !list[j].Is("TOP")) return list;
            int k = SkipInsignificant(list, j + 1);
            List<Token> limit;
            int end;
            if (k < list.Count && list[k].IsSymbol("("))
            {
                end = MatchParenthesis(list, k);
                limit = list.GetRange(k, end - k + 1);
            }
            else
            {
                end = k;
                limit = [list[k]];
            }
            var after = NextSignificant(list, end + 1);
            if (after is not null && (after.Is("PERCENT") || after.Is("WITH")))
                throw new NotSupportedException("TOP … PERCENT / WITH TIES has no translation to PostgreSQL.");
            var result = list.Take(j).ToList();
            result.AddRange(list.Skip(end + 1));
            result.Add(Token.Raw(" LIMIT "));
            result.AddRange(limit);
            return result;
        }
        return list;
    }

    /// <summary>INSERT/UPDATE/DELETE … OUTPUT INSERTED.x, … -> … RETURNING x, ….</summary>
    private static List<Token> MoveOutput(List<Token> list)
    {
        int depth = 0;
        for (int i = 0; i < list.Count; i++)
        {
            var t = list[i];
            if (t.IsSymbol("(")) depth++;
            else if (t.IsSymbol(")")) depth--;
            if (depth != 0 || !t.Is("OUTPUT")) continue;
            int end = i + 1, d = 0;
            while (end < list.Count)
            {
                var u = list[end];
                if (u.IsSymbol("(")) d++;
                else if (u.IsSymbol(")")) d--;
                if (d == 0 && (u.Is("VALUES") || u.Is("SELECT") || u.Is("DEFAULT") || u.Is("FROM") || u.Is("WHERE") || u.Is("WITH"))) break;
                if (d == 0 && u.Is("INTO")) throw new NotSupportedException("OUTPUT … INTO has no translation to PostgreSQL.");
                end++;
            }
            var returning = new List<Token>();
            for (int k = i + 1; k < end; k++)
            {
                // DELETED.x in an UPDATE also becomes RETURNING x, which PostgreSQL fills from the
                // updated row, not with the old values that SQL Server's DELETED gives.
                if ((list[k].Is("INSERTED") || list[k].Is("DELETED")) && k + 1 < end && list[k + 1].IsSymbol(".")) { k++; continue; }
                returning.Add(list[k]);
            }
            var result = list.Take(i).ToList();
            result.AddRange(list.Skip(end));
            result.Add(Token.Raw(" RETURNING "));
            result.AddRange(returning);
            return result;
        }
        return list;
    }

    private static int MatchParenthesis(List<Token> list, int open)
    {
        int depth = 0;
        for (int i = open; i < list.Count; i++)
        {
            if (list[i].IsSymbol("(")) depth++;
            else if (list[i].IsSymbol(")") && --depth == 0) return i;
        }
        throw new InvalidOperationException("Unbalanced parentheses in the SQL text.");
    }

    /// <summary>SQL Server sorts NULL first ascending and last descending; PostgreSQL the other way.</summary>
    private static List<Token> AddNullsOrder(List<Token> list)
    {
        var inserts = new SortedDictionary<int, string>();
        int depth = 0;
        for (int i = 0; i < list.Count; i++)
        {
            var t = list[i];
            if (t.IsSymbol("(")) depth++;
            else if (t.IsSymbol(")")) depth--;
            if (!t.Is("ORDER")) continue;
            int by = SkipInsignificant(list, i + 1);
            if (by >= list.Count || !list[by].Is("BY")) continue;

            int d = 0, lastSignificant = -1;
            bool hasNulls = false, descending = false;
            void EndItem()
            {
                if (lastSignificant >= 0 && !hasNulls) inserts[lastSignificant] = descending ? " NULLS LAST" : " NULLS FIRST";
                lastSignificant = -1;
                hasNulls = descending = false;
            }
            int k = by + 1;
            for (; k < list.Count; k++)
            {
                var u = list[k];
                if (!u.IsSignificant) continue;
                if (d == 0 && (u.IsSymbol(")") || u.IsSymbol(";") || u.Kind == TokenKind.Raw || (u.Kind == TokenKind.Word && OrderByEnds.Contains(u.Value)))) break;
                if (d == 0 && u.IsSymbol(",")) { EndItem(); continue; }
                if (u.IsSymbol("(")) d++;
                else if (u.IsSymbol(")")) d--;
                if (d == 0 && u.Is("NULLS")) hasNulls = true;
                if (d == 0) descending = u.Is("DESC");
                lastSignificant = k;
            }
            EndItem();
        }
        if (inserts.Count == 0) return list;
        var result = new List<Token>(list.Count + inserts.Count);
        for (int i = 0; i < list.Count; i++)
        {
            result.Add(list[i]);
            if (inserts.TryGetValue(i, out var text)) result.Add(Token.Raw(text));
        }
        return result;
    }

    private static PgStatement Render(List<Token> list, SqlParameterCollection parameters, IDictionary<string, string> names)
    {
        var sql = new StringBuilder();
        var bound = new List<SqlParameter>();
        var positions = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < list.Count; i++)
        {
            var t = list[i];
            switch (t.Kind)
            {
                case TokenKind.Quoted:
                case TokenKind.Word when !IsKeywordOrFunction(t):
                {
                    // A `dbo.` qualifier names SQL Server's default schema: the tables are in PostgreSQL's.
                    if (string.Equals(t.Value, "dbo", StringComparison.OrdinalIgnoreCase))
                    {
                        int dot = SkipInsignificant(list, i + 1);
                        if (dot < list.Count && list[dot].IsSymbol("."))
                        {
                            i = dot;
                            continue;
                        }
                    }
                    names.TryAdd(t.Value.ToLowerInvariant(), t.Value);
                    sql.Append(t.Kind == TokenKind.Quoted ? QuoteName(t.Value) : t.Text);
                    break;
                }
                case TokenKind.Word:
                    i = RenderKeywordOrFunction(list, i, sql);
                    break;
                case TokenKind.Parameter:
                {
                    if (!positions.TryGetValue(t.Value, out int position))
                    {
                        var parameter = parameters.Find(t.Value)
                            ?? throw new InvalidOperationException($"Must declare the scalar variable \"@{t.Value}\".");
                        bound.Add(parameter);
                        position = bound.Count;
                        positions.Add(t.Value, position);
                    }
                    sql.Append('$').Append(position.ToString(CultureInfo.InvariantCulture));
                    break;
                }
                default:
                    sql.Append(t.Text);
                    break;
            }
        }
        return new PgStatement(sql.ToString(), bound);
    }

    private static bool IsKeywordOrFunction(Token t) =>
        t.Value.ToUpperInvariant() is "LIKE" or "ISNULL" or "GETUTCDATE" or "SYSUTCDATETIME" or "GETDATE" or "SYSDATETIME"
            or "SYSDATETIMEOFFSET" or "SCOPE_IDENTITY" or "@@IDENTITY" or "NEWID";

    private static int RenderKeywordOrFunction(List<Token> list, int i, StringBuilder sql)
    {
        var t = list[i];
        switch (t.Value.ToUpperInvariant())
        {
            // ILIKE has no T-SQL [abc] or [^abc] character classes, so such a pattern matches the
            // brackets literally here, not as a set as in SQL Server.
            case "LIKE": sql.Append("ILIKE"); return i;
            // COALESCE takes its type from all its arguments, whereas ISNULL takes the first
            // argument's, so ISNULL(shortColumn, longText) is not cut to the column's length here.
            case "ISNULL": sql.Append("COALESCE"); return i;
            case "NEWID": sql.Append("gen_random_uuid"); return i;
            // lastval() gives the value last taken from any sequence in the session, including one
            // advanced by a trigger, and fails if none was used yet; SCOPE_IDENTITY is limited to
            // the current scope, gives NULL in that case and returns numeric rather than bigint.
            case "SCOPE_IDENTITY": sql.Append("lastval"); return i;
            case "@@IDENTITY": sql.Append("lastval()"); return i;
        }
        // Niladic date functions: drop the "()" that follows.
        int open = SkipInsignificant(list, i + 1);
        int close = open < list.Count && list[open].IsSymbol("(") ? SkipInsignificant(list, open + 1) : -1;
        int last = close >= 0 && close < list.Count && list[close].IsSymbol(")") ? close : i;
        // now() and LOCALTIMESTAMP hold the start time of the current transaction, so every call
        // in one transaction gives the same value, while SQL Server's functions read the clock for
        // each statement; LOCALTIMESTAMP follows the session time zone, which ToNpgsql sets to UTC
        // when the connection string names none.
        sql.Append(t.Value.ToUpperInvariant() switch
        {
            "GETUTCDATE" or "SYSUTCDATETIME" => "(now() AT TIME ZONE 'UTC')",
            "SYSDATETIMEOFFSET" => "now()",
            _ => "LOCALTIMESTAMP",
        });
        return last;
    }
}
