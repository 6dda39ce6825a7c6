// Stand-in part of Microsoft.ApplicationBlocks.Data (SQL Server can't be had here):
// turns the T-SQL batches the project sends into MariaDB statements, one statement at a time.
// Only the T-SQL forms the project's SQL uses are translated.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Microsoft.ApplicationBlocks.Data
{
    internal enum TokenKind { Word, Quoted, Str, Num, Param, Sym, Group, Raw }

    internal sealed class Token
    {
        public TokenKind Kind;
        public string Text;
        public List<Token> Items;

        public Token(TokenKind kind, string text, List<Token> items = null)
        {
            Kind = kind;
            Text = text;
            Items = items;
        }

        public bool Is(params string[] words)
        {
            if (Kind != TokenKind.Word) return false;
            foreach (string w in words)
                if (string.Equals(Text, w, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        public bool IsSym(string s)
        {
            return Kind == TokenKind.Sym && Text == s;
        }

        public bool IsName
        {
            get { return Kind == TokenKind.Word || Kind == TokenKind.Quoted; }
        }

        /// <summary>Text of a string literal without its quotes.</summary>
        public string StrValue
        {
            get { return Text.Substring(1, Text.Length - 2).Replace("''", "'"); }
        }
    }

    /// <summary>One MariaDB statement of a translated batch.</summary>
    internal sealed class TranslatedStatement
    {
        public string Sql;
        /// <summary>INSERT/UPDATE/DELETE: its rows count in the batch's rows affected.</summary>
        public bool CountsRows;
        /// <summary>A statement run only under an IF: it counts only when it touched rows.</summary>
        public bool CountsOnlyIfRows;
        /// <summary>Result columns written CAST(... AS bit): SQL Server returns them as bit (bool).</summary>
        public HashSet<string> BitColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>BACKUP DATABASE x TO DISK = file: the file (a string, or the name of a @parameter) SqlHelper dumps the tables to.</summary>
        public string BackupToDisk;
    }

    internal static class TSqlTranslator
    {
        // MariaDB reserved words that T-SQL code uses as plain names (Alarm.repeat, ...): quoted when not a call.
        static readonly HashSet<string> MariaDbReserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ACCESSIBLE", "ANALYZE", "ASENSITIVE", "BEFORE", "BOTH", "CALL", "CHANGE", "CONDITION", "DATABASES", "DELAYED",
            "DESCRIBE", "DETERMINISTIC", "DISTINCTROW", "DIV", "DUAL", "EACH", "ELSEIF", "ENCLOSED", "ESCAPED", "FORCE",
            "FULLTEXT", "HIGH_PRIORITY", "IGNORE", "INFILE", "INOUT", "INSENSITIVE", "INTERVAL", "ITERATE", "KEYS", "LEADING",
            "LEAVE", "LIMIT", "LINEAR", "LINES", "LOAD", "LOCALTIME", "LOCALTIMESTAMP", "LOCK", "LONG", "LOOP", "LOW_PRIORITY",
            "MATCH", "MAXVALUE", "MOD", "MODIFIES", "OFFSET", "OPTIMIZE", "OPTIONALLY", "OUT", "OUTFILE", "PARTITION", "PORTION",
            "PURGE", "RANGE", "READ", "READS", "READ_WRITE", "RECURSIVE", "REGEXP", "RELEASE", "RENAME", "REPEAT", "REQUIRE",
            "RESIGNAL", "RETURNING", "RLIKE", "ROWS", "ROW_NUMBER", "SCHEMAS", "SENSITIVE", "SEPARATOR", "SIGNAL", "SPATIAL",
            "SPECIFIC", "SQL", "SQLEXCEPTION", "SQLSTATE", "SQLWARNING", "SSL", "STARTING", "STRAIGHT_JOIN", "TERMINATED",
            "TRAILING", "UNDO", "UNLOCK", "UNSIGNED", "USAGE", "UTC_DATE", "UTC_TIME", "UTC_TIMESTAMP", "VARYING", "WRITE",
            "XOR", "ZEROFILL", "TRUE", "FALSE", "DAY_HOUR", "DAY_MICROSECOND", "DAY_MINUTE", "DAY_SECOND", "HOUR_MICROSECOND",
            "HOUR_MINUTE", "HOUR_SECOND", "MINUTE_MICROSECOND", "MINUTE_SECOND", "SECOND_MICROSECOND", "YEAR_MONTH"
        };

        static readonly HashSet<string> StatementWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "SET", "IF", "DECLARE", "EXEC", "EXECUTE", "CREATE", "ALTER", "DROP",
            "TRUNCATE", "USE", "PRINT", "GRANT"
        };

        // Words that end an expression when looking for the operands of '+'.
        static readonly HashSet<string> ExpressionBoundaries = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "AS", "THEN", "ELSE", "WHEN", "END", "CASE", "ON", "IN", "BETWEEN",
            "LIKE", "IS", "SET", "VALUES", "ORDER", "GROUP", "BY", "HAVING", "UNION", "ALL", "DISTINCT", "TOP", "JOIN",
            "INNER", "OUTER", "CROSS", "FULL", "EXISTS", "INTO", "ASC", "DESC", "INSERT", "UPDATE", "DELETE", "IF", "EXCEPT",
            "INTERSECT", "DEFAULT"
        };

        static readonly HashSet<string> StringFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "RIGHT", "LEFT", "LTRIM", "RTRIM", "TRIM", "SUBSTRING", "REPLACE", "UPPER", "LOWER", "CONCAT", "STR", "CHAR",
            "NCHAR", "REPLICATE", "SPACE", "STUFF", "QUOTENAME", "FORMAT"
        };

        // ---------------------------------------------------------------- lexer

        static List<Token> Lex(string sql)
        {
            var stack = new Stack<List<Token>>();
            var current = new List<Token>();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && sql[i + 1] == '-')
                {
                    while (i < n && sql[i] != '\n') i++;
                    continue;
                }
                if (c == '/' && i + 1 < n && sql[i + 1] == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    // An unclosed block comment here silently swallows the rest of the batch,
                    // unlike SQL Server, which rejects the batch with a missing end comment mark
                    // error.
                    i = end < 0 ? n : end + 2;
                    continue;
                }
                if ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\'')
                {
                    i++;
                    c = '\'';
                }
                if (c == '\'')
                {
                    int j = i + 1;
                    while (true)
                    {
                        if (j >= n) throw new FormatException("Unclosed quotation mark in the SQL text.");
                        if (sql[j] == '\'')
                        {
                            if (j + 1 < n && sql[j + 1] == '\'') { j += 2; continue; }
                            break;
                        }
                        j++;
                    }
                    current.Add(new Token(TokenKind.Str, sql.Substring(i, j - i + 1)));
                    i = j + 1;
                    continue;
                }
                if (c == '[' || c == '"' || c == '`')
                {
                    char close = c == '[' ? ']' : c;
                    var name = new StringBuilder();
                    int j = i + 1;
                    while (true)
                    {
                        if (j >= n) throw new FormatException("Unclosed quoted identifier in the SQL text.");
                        if (sql[j] == close)
                        {
                            if (j + 1 < n && sql[j + 1] == close) { name.Append(close); j += 2; continue; }
                            break;
                        }
                        name.Append(sql[j]);
                        j++;
                    }
                    current.Add(new Token(TokenKind.Quoted, name.ToString()));
                    i = j + 1;
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
                {
                    int j = i;
                    if (c == '0' && i + 1 < n && (sql[i + 1] == 'x' || sql[i + 1] == 'X'))
                    {
                        j += 2;
                        while (j < n && Uri.IsHexDigit(sql[j])) j++;
                    }
                    else
                    {
                        while (j < n && char.IsDigit(sql[j])) j++;
                        if (j < n && sql[j] == '.') { j++; while (j < n && char.IsDigit(sql[j])) j++; }
                        if (j + 1 < n && (sql[j] == 'e' || sql[j] == 'E') && (char.IsDigit(sql[j + 1]) || ((sql[j + 1] == '+' || sql[j + 1] == '-') && j + 2 < n && char.IsDigit(sql[j + 2]))))
                        {
                            j += 2;
                            while (j < n && char.IsDigit(sql[j])) j++;
                        }
                    }
                    current.Add(new Token(TokenKind.Num, sql.Substring(i, j - i)));
                    i = j;
                    continue;
                }
                if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
                {
                    int j = i + 1;
                    while (j < n && (char.IsLetterOrDigit(sql[j]) || sql[j] == '_' || sql[j] == '@' || sql[j] == '#' || sql[j] == '$')) j++;
                    string word = sql.Substring(i, j - i);
                    current.Add(new Token(c == '@' ? TokenKind.Param : TokenKind.Word, word));
                    i = j;
                    continue;
                }
                if (c == '(')
                {
                    stack.Push(current);
                    current = new List<Token>();
                    i++;
                    continue;
                }
                // A ')' with no open parenthesis is kept here as a plain symbol token, unlike SQL
                // Server, which rejects unbalanced parentheses as a syntax error.
                if (c == ')' && stack.Count > 0)
                {
                    var group = new Token(TokenKind.Group, null, current);
                    current = stack.Pop();
                    current.Add(group);
                    i++;
                    continue;
                }
                if (i + 1 < n)
                {
                    string two = sql.Substring(i, 2);
                    if (two == "<>" || two == "!=" || two == ">=" || two == "<=" || two == "!<" || two == "!>")
                    {
                        current.Add(new Token(TokenKind.Sym, two == "!<" ? ">=" : two == "!>" ? "<=" : two));
                        i += 2;
                        continue;
                    }
                }
                current.Add(new Token(TokenKind.Sym, c.ToString()));
                i++;
            }
            if (stack.Count > 0) throw new FormatException("Missing ')' in the SQL text.");
            return current;
        }

        // ---------------------------------------------------------------- statements

        /// <summary>Splits a T-SQL batch into MariaDB statements.</summary>
        public static List<TranslatedStatement> Translate(string batch)
        {
            var result = new List<TranslatedStatement>();
            foreach (List<Token> statement in SplitStatements(Lex(batch)))
            {
                TranslatedStatement translated = TranslateStatement(statement);
                if (translated != null) result.Add(translated);
            }
            return result;
        }

        static List<List<Token>> SplitStatements(List<Token> tokens)
        {
            var statements = new List<List<Token>>();
            var cur = new List<Token>();
            string kind = null;
            bool valuesSeen = false, setSeen = false, inIf = false, ifBodyStarted = false;

            foreach (Token t in tokens)
            {
                if (t.IsSym(";"))
                {
                    if (cur.Count > 0) statements.Add(cur);
                    cur = new List<Token>();
                    kind = null;
                    inIf = ifBodyStarted = false;
                    continue;
                }
                if (t.Kind == TokenKind.Word && StatementWords.Contains(t.Text) && cur.Count > 0)
                {
                    string w = t.Text.ToUpperInvariant();
                    Token prev = cur[cur.Count - 1];
                    bool continues;
                    if (inIf && (!ifBodyStarted || prev.Is("ELSE")))
                    {
                        ifBodyStarted = true;
                        kind = w;
                        valuesSeen = setSeen = false;
                        continues = true;
                    }
                    else if (w == "SELECT")
                        continues = prev.Is("UNION", "ALL", "EXCEPT", "INTERSECT", "AS") || (kind == "INSERT" && !valuesSeen) || kind == "CREATE";
                    else if (w == "SET")
                    {
                        continues = (kind == "UPDATE" && !setSeen) || prev.Is("DELETE", "UPDATE") || kind == "ALTER";
                        if (kind == "UPDATE") setSeen = true;
                    }
                    else if (w == "UPDATE" || w == "DELETE")
                        continues = prev.Is("ON");
                    else if (w == "DROP" || w == "ALTER")
                        continues = kind == "ALTER";
                    else if (w == "IF")
                        continues = prev.Is("TABLE", "DATABASE", "INDEX", "VIEW", "COLUMN", "USER");
                    else
                        continues = false;

                    if (!continues)
                    {
                        statements.Add(cur);
                        cur = new List<Token>();
                    }
                }
                if (cur.Count == 0 && t.Kind == TokenKind.Word)
                {
                    kind = t.Text.ToUpperInvariant();
                    valuesSeen = setSeen = false;
                    inIf = kind == "IF";
                    ifBodyStarted = false;
                }
                if (t.Is("VALUES")) valuesSeen = true;
                cur.Add(t);
            }
            if (cur.Count > 0) statements.Add(cur);
            return statements;
        }

        static TranslatedStatement TranslateStatement(List<Token> st)
        {
            Token first = st[0];
            // Session settings SQL Server needs and MariaDB doesn't (dates are read as ymd anyway).
            if (first.Is("SET") && st.Count >= 2 && st[1].Is("DATEFORMAT", "ANSI_NULLS", "QUOTED_IDENTIFIER", "NOCOUNT",
                    "ANSI_PADDING", "ANSI_WARNINGS", "ARITHABORT", "CONCAT_NULL_YIELDS_NULL", "XACT_ABORT", "IDENTITY_INSERT",
                    "LANGUAGE", "NUMERIC_ROUNDABORT"))
                return null;
            // USE and PRINT produce no statement at all in this stub, whereas SQL Server switches
            // the current database for USE and sends the message text to the client for PRINT.
            if (first.Is("USE", "PRINT")) return null;
            // BACKUP yields no SQL here: only the token two places after DISK is kept, as literal
            // text or parameter name, and every other BACKUP option is ignored, whereas SQL Server
            // writes a backup in its own format.
            if (first.Is("BACKUP"))
            {
                Token disk = st[st.FindIndex(t => t.Is("DISK")) + 2];
                return new TranslatedStatement { BackupToDisk = disk.Kind == TokenKind.Str ? disk.StrValue : disk.Text };
            }
            if (first.Is("ALTER") && st.Count > 3 && st.Skip(2).Any(t => t.Is("CHECK", "NOCHECK")) && !st.Any(t => t.Is("ADD")))
                return null; // ALTER TABLE x CHECK CONSTRAINT y

            bool hasUnion = Flatten(st).Any(t => t.Is("UNION"));
            var ctx = new Context { HasUnion = hasUnion };

            if (first.Is("IF")) return TranslateIf(st, ctx);
            if (first.Is("CREATE") && st.Count > 2 && st[1].Is("TABLE")) st = CreateTable(st);
            else if (first.Is("CREATE")) st = CreateIndex(st);
            else if (first.Is("ALTER") && st.Count > 2 && st[1].Is("TABLE")) st = AlterTable(st);

            var result = new TranslatedStatement { Sql = Render(Rewrite(st, ctx)), BitColumns = ctx.BitColumns };
            result.CountsRows = first.Is("INSERT", "UPDATE", "DELETE");
            return result;
        }

        sealed class Context
        {
            public bool HasUnion;
            public HashSet<string> BitColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        static IEnumerable<Token> Flatten(List<Token> tokens)
        {
            foreach (Token t in tokens)
            {
                yield return t;
                if (t.Kind == TokenKind.Group)
                    foreach (Token inner in Flatten(t.Items)) yield return inner;
            }
        }

        /// <summary>IF [NOT] EXISTS (...) INSERT ... VALUES (...) becomes INSERT ... SELECT ... WHERE [NOT] EXISTS (...).</summary>
        static TranslatedStatement TranslateIf(List<Token> st, Context ctx)
        {
            // Only the IF [NOT] EXISTS (...) INSERT ... VALUES (...) form is translated, with a
            // single row and no ELSE; any other IF throws NotSupportedException, unlike SQL
            // Server, which runs an IF with any statement or BEGIN ... END block and an optional
            // ELSE.
            int body = 1;
            while (body < st.Count && !(st[body].Kind == TokenKind.Word && StatementWords.Contains(st[body].Text))) body++;
            if (body >= st.Count) throw new NotSupportedException("IF without a statement is not supported by the stand-in.");
            List<Token> condition = st.GetRange(1, body - 1);
            List<Token> statement = st.GetRange(body, st.Count - body);

            int values = statement.FindIndex(t => t.Is("VALUES"));
            bool singleRowInsert = statement[0].Is("INSERT") && values > 0 && values == statement.Count - 2 && statement[values + 1].Kind == TokenKind.Group;
            if (!singleRowInsert || statement.Any(t => t.Is("ELSE")))
                throw new NotSupportedException("Only IF ... INSERT ... VALUES (...) is supported by the stand-in.");

            var tokens = new List<Token>(statement.GetRange(0, values));
            tokens.Add(new Token(TokenKind.Word, "SELECT"));
            tokens.AddRange(statement[values + 1].Items);
            tokens.Add(new Token(TokenKind.Word, "FROM"));
            tokens.Add(new Token(TokenKind.Raw, "DUAL"));
            tokens.Add(new Token(TokenKind.Word, "WHERE"));
            tokens.AddRange(condition);
            return new TranslatedStatement { Sql = Render(Rewrite(tokens, ctx)), CountsOnlyIfRows = true };
        }

        // ---------------------------------------------------------------- DDL

        static List<Token> DropDbo(List<Token> tokens, int start)
        {
            // [dbo].[X] -> X
            if (start + 2 < tokens.Count && tokens[start].IsName && tokens[start].Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && tokens[start + 1].IsSym("."))
                tokens.RemoveRange(start, 2);
            return tokens;
        }

        static List<Token> CreateTable(List<Token> st)
        {
            st = DropDbo(new List<Token>(st), 2);
            int g = st.FindIndex(t => t.Kind == TokenKind.Group);
            if (g < 0) return st;
            var result = st.GetRange(0, g);
            // What follows the column list (ON [PRIMARY], TEXTIMAGE_ON ..., WITH (...)) is SQL Server storage: dropped.

            var defs = SplitOn(st[g].Items, ",");
            var keyColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var def in defs)
            {
                if (def.Count == 0) continue;
                int pk = def.FindIndex(t => t.Is("PRIMARY"));
                if (pk < 0) continue;
                if (IsTableConstraint(def))
                {
                    Token cols = def.Skip(pk).FirstOrDefault(t => t.Kind == TokenKind.Group);
                    if (cols != null)
                        foreach (var c in SplitOn(cols.Items, ",")) if (c.Count > 0) keyColumns.Add(c[0].Text);
                }
                else keyColumns.Add(def[0].Text);
            }

            var columns = new List<List<Token>>();
            var varcharSizes = new Dictionary<List<Token>, int>();
            foreach (var def in defs)
            {
                if (def.Count == 0) continue;
                if (IsTableConstraint(def))
                {
                    columns.Add(StripStorage(def));
                    continue;
                }
                int size;
                List<Token> column = ColumnDefinition(def, out size);
                if (size > 0 && !keyColumns.Contains(def[0].Text)) varcharSizes[column] = size;
                columns.Add(column);
            }

            // MariaDB limits a row's VARCHARs to 65535 bytes (4 per utf8mb4 character): the longest go to LONGTEXT.
            int total = varcharSizes.Values.Sum(s => s * 4 + 2);
            // A column moved to LONGTEXT no longer enforces the length limit that SQL Server's
            // nvarchar(n) does. For example, four nvarchar(4000) columns count 4 × 16002 = 64008 >
            // 60000, so one goes to LONGTEXT, leaving 48006, and the loop stops.
            foreach (var column in varcharSizes.OrderByDescending(kv => kv.Value).Select(kv => kv.Key).ToList())
            {
                if (total <= 60000) break;
                total -= varcharSizes[column] * 4 + 2;
                column[1] = new Token(TokenKind.Raw, "LONGTEXT");
            }

            var items = new List<Token>();
            foreach (var column in columns)
            {
                if (items.Count > 0) items.Add(new Token(TokenKind.Sym, ","));
                items.AddRange(column);
            }
            result.Add(new Token(TokenKind.Group, null, items));
            return result;
        }

        static bool IsTableConstraint(List<Token> def)
        {
            return def[0].Is("CONSTRAINT", "PRIMARY", "UNIQUE", "FOREIGN", "CHECK", "INDEX", "KEY");
        }

        /// <summary>Drops CLUSTERED/NONCLUSTERED, WITH (...), ON [filegroup] and INCLUDE (...) from a constraint or index.</summary>
        static List<Token> StripStorage(List<Token> def)
        {
            var result = new List<Token>();
            for (int i = 0; i < def.Count; i++)
            {
                Token t = def[i];
                if (t.Is("CLUSTERED", "NONCLUSTERED")) continue;
                if (t.Is("WITH", "INCLUDE") && i + 1 < def.Count && def[i + 1].Kind == TokenKind.Group) { i++; continue; }
                if (t.Is("ON") && i + 1 < def.Count && def[i + 1].IsName && !def[i + 1].Is("DELETE", "UPDATE") && (i + 2 >= def.Count || def[i + 2].Kind != TokenKind.Group && !def[i + 2].IsSym("."))) { i++; continue; }
                if (t.Is("TEXTIMAGE_ON") && i + 1 < def.Count) { i++; continue; }
                result.Add(t);
            }
            return result;
        }

        /// <summary>name type [options]: maps the type and the options SQL Server has and MariaDB names otherwise.</summary>
        static List<Token> ColumnDefinition(List<Token> def, out int varcharSize)
        {
            var result = new List<Token> { def[0] };
            int i = 1;
            varcharSize = 0;
            if (i < def.Count && def[i].IsName)
            {
                Token type = def[i];
                Token args = i + 1 < def.Count && def[i + 1].Kind == TokenKind.Group ? def[i + 1] : null;
                i += args != null ? 2 : 1;
                string mapped = MapType(type.Text, args, out varcharSize);
                result.Add(new Token(TokenKind.Raw, mapped));
            }
            for (; i < def.Count; i++)
            {
                Token t = def[i];
                if (t.Is("CONSTRAINT") && i + 1 < def.Count) { i++; continue; }
                if (t.Is("IDENTITY"))
                {
                    if (i + 1 < def.Count && def[i + 1].Kind == TokenKind.Group) i++;
                    result.Add(new Token(TokenKind.Raw, "AUTO_INCREMENT"));
                    continue;
                }
                if (t.Is("ROWGUIDCOL", "SPARSE", "CLUSTERED", "NONCLUSTERED")) continue;
                if (t.Is("COLLATE") && i + 1 < def.Count) { i++; continue; }
                if (t.Is("NOT") && i + 2 < def.Count && def[i + 1].Is("FOR") && def[i + 2].Is("REPLICATION")) { i += 2; continue; }
                if (t.Is("DEFAULT") && i + 1 < def.Count)
                {
                    // DEFAULT value or DEFAULT (expression), always sent as an expression in parentheses.
                    var expr = new List<Token> { def[i + 1] };
                    i++;
                    if (def[i].Kind == TokenKind.Word && i + 1 < def.Count && def[i + 1].Kind == TokenKind.Group) { expr.Add(def[i + 1]); i++; }
                    if (def[i].IsSym("-") && i + 1 < def.Count) { expr.Add(def[i + 1]); i++; }
                    result.Add(t);
                    result.Add(new Token(TokenKind.Group, null, expr));
                    continue;
                }
                result.Add(t);
            }
            return result;
        }

        static string MapType(string name, Token args, out int varcharSize)
        {
            varcharSize = 0;
            string a = args == null ? null : Render(args.Items);
            bool max = a != null && a.Equals("max", StringComparison.OrdinalIgnoreCase);
            switch (name.ToLowerInvariant())
            {
                // CHAR(36) accepts any text up to 36 characters and compares it as text, unlike
                // SQL Server's uniqueidentifier, which rejects strings that are not GUIDs.
                case "uniqueidentifier": return "CHAR(36)";
                // MariaDB's BOOL is TINYINT(1) and stores any small integer as given, unlike SQL
                // Server's bit, which stores 1 for every non-zero value.
                case "bit": return "BOOL";
                case "tinyint": return "TINYINT UNSIGNED";
                case "smallint": return "SMALLINT";
                case "int": case "integer": return "INT";
                case "bigint": return "BIGINT";
                case "decimal": case "numeric": return "DECIMAL(" + (a ?? "18,0") + ")";
                case "money": return "DECIMAL(19,4)";
                case "smallmoney": return "DECIMAL(10,4)";
                case "float":
                    int bits;
                    return a != null && int.TryParse(a, out bits) && bits <= 24 ? "FLOAT" : "DOUBLE";
                case "real": return "FLOAT";
                case "nvarchar": case "varchar": case "sysname":
                    if (max) return "LONGTEXT";
                    varcharSize = a == null ? 1 : int.Parse(a, CultureInfo.InvariantCulture);
                    return "VARCHAR(" + varcharSize + ")";
                case "nchar": case "char": return "CHAR(" + (a ?? "1") + ")";
                case "text": case "ntext": case "xml": return "LONGTEXT";
                case "datetime": return "DATETIME(3)";
                // SQL Server's default datetime2, datetimeoffset and time precision is 7
                // fractional digits (100 ns); MariaDB stops at 6, so the seventh digit is lost.
                // datetimeoffset also loses its time zone offset here, since DATETIME carries
                // none.
                case "datetime2": case "datetimeoffset": return "DATETIME(" + Math.Min(6, a == null ? 7 : int.Parse(a, CultureInfo.InvariantCulture)) + ")";
                case "smalldatetime": return "DATETIME";
                case "date": return "DATE";
                case "time": return "TIME(" + Math.Min(6, a == null ? 7 : int.Parse(a, CultureInfo.InvariantCulture)) + ")";
                case "varbinary": case "binary":
                    return max ? "LONGBLOB" : name.ToUpperInvariant() + "(" + (a ?? "1") + ")";
                case "image": return "LONGBLOB";
                default: throw new NotSupportedException("Column type " + name + " is not supported by the stand-in.");
            }
        }

        static List<Token> CreateIndex(List<Token> st)
        {
            var result = StripStorage(st);
            int on = result.FindIndex(t => t.Is("ON"));
            if (on > 0) DropDbo(result, on + 1);
            return result;
        }

        /// <summary>ALTER TABLE x [WITH CHECK] ADD CONSTRAINT n DEFAULT v FOR c / ADD CONSTRAINT ... / ADD column.</summary>
        static List<Token> AlterTable(List<Token> st)
        {
            st = DropDbo(new List<Token>(st), 2);
            var result = st.GetRange(0, 3);
            int i = 3;
            if (i + 1 < st.Count && st[i].Is("WITH") && st[i + 1].Is("CHECK", "NOCHECK")) i += 2;
            if (i < st.Count && st[i].Is("ADD"))
            {
                var rest = st.GetRange(i + 1, st.Count - i - 1);
                int forIndex = rest.FindIndex(t => t.Is("FOR"));
                int defaultIndex = rest.FindIndex(t => t.Is("DEFAULT"));
                if (defaultIndex >= 0 && forIndex > defaultIndex && forIndex + 1 < rest.Count)
                {
                    result.Add(new Token(TokenKind.Raw, "ALTER COLUMN"));
                    result.Add(rest[forIndex + 1]);
                    result.Add(new Token(TokenKind.Raw, "SET DEFAULT"));
                    result.Add(new Token(TokenKind.Group, null, rest.GetRange(defaultIndex + 1, forIndex - defaultIndex - 1)));
                    return result;
                }
                result.Add(st[i]);
                if (rest.Count > 0 && IsTableConstraint(rest)) result.AddRange(StripStorage(rest));
                else
                {
                    int size;
                    foreach (var column in SplitOn(rest, ","))
                    {
                        if (result.Count > 4) result.Add(new Token(TokenKind.Sym, ","));
                        result.AddRange(ColumnDefinition(column, out size));
                    }
                }
                return result;
            }
            result.AddRange(st.Skip(i));
            return result;
        }

        // ---------------------------------------------------------------- expressions

        static List<List<Token>> SplitOn(List<Token> tokens, string sym)
        {
            var parts = new List<List<Token>> { new List<Token>() };
            foreach (Token t in tokens)
            {
                if (t.IsSym(sym)) parts.Add(new List<Token>());
                else parts[parts.Count - 1].Add(t);
            }
            return parts;
        }

        static List<Token> Join(List<List<Token>> parts, string sym)
        {
            var result = new List<Token>();
            for (int i = 0; i < parts.Count; i++)
            {
                if (i > 0) result.Add(new Token(TokenKind.Sym, sym));
                result.AddRange(parts[i]);
            }
            return result;
        }

        static Token Call(string function, List<Token> args)
        {
            return new Token(TokenKind.Group, function, args);
        }

        /// <summary>Rewrites one level of tokens (and, through it, the groups inside it).</summary>
        static List<Token> Rewrite(List<Token> tokens, Context ctx)
        {
            tokens = Concatenation(tokens);
            tokens = SelectItems(tokens, ctx);
            tokens = Top(tokens);

            var result = new List<Token>();
            for (int i = 0; i < tokens.Count; i++)
            {
                Token t = tokens[i];
                Token next = i + 1 < tokens.Count ? tokens[i + 1] : null;
                Token prev = result.Count > 0 ? result[result.Count - 1] : null;

                if (t.IsName && t.Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && next != null && next.IsSym(".") && i + 2 < tokens.Count && tokens[i + 2].IsName)
                {
                    i++;
                    continue;
                }
                if (t.Kind == TokenKind.Word && next != null && next.Kind == TokenKind.Group && next.Text == null && (prev == null || !prev.IsSym(".")))
                {
                    Token call = Function(t, next.Items);
                    if (call != null)
                    {
                        result.Add(call);
                        i++;
                        continue;
                    }
                }
                if (t.Kind == TokenKind.Word && MariaDbReserved.Contains(t.Text) && (next == null || next.Kind != TokenKind.Group))
                {
                    result.Add(new Token(TokenKind.Quoted, t.Text));
                    continue;
                }
                if (t.Kind == TokenKind.Str && IsBoolText(t.StrValue) && KeepsBoolText(prev, next, ctx) == false)
                {
                    if (next != null && next.Is("AS") && i + 2 < tokens.Count) ctx.BitColumns.Add(tokens[i + 2].Text);
                    result.Add(new Token(TokenKind.Num, t.StrValue.Equals("true", StringComparison.OrdinalIgnoreCase) ? "1" : "0"));
                    continue;
                }
                result.Add(t);
            }

            foreach (Token t in result)
                if (t.Kind == TokenKind.Group) t.Items = Rewrite(t.Items, ctx);
            return result;
        }

        static bool IsBoolText(string s)
        {
            return s.Equals("true", StringComparison.OrdinalIgnoreCase) || s.Equals("false", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 'True'/'False' stay text where SQL Server gives text (THEN 'TRUE', a 'TRUE' AS x column); elsewhere they
        /// meet a bit column and SQL Server reads them as 1/0.
        /// </summary>
        static bool KeepsBoolText(Token prev, Token next, Context ctx)
        {
            if (prev != null && prev.Is("THEN", "ELSE")) return true;
            bool selectItem = prev != null && (prev.IsSym(",") || prev.Is("SELECT", "DISTINCT"));
            return selectItem && next != null && next.Is("AS") && !ctx.HasUnion;
        }

        /// <summary>T-SQL functions MariaDB names or writes otherwise; null when the call stays as it is.</summary>
        static Token Function(Token name, List<Token> args)
        {
            switch (name.Text.ToUpperInvariant())
            {
                case "ISNULL": return Call("IFNULL", args);
                // NOW(3) gives whole milliseconds, unlike SQL Server's datetime, which rounds to
                // .000, .003 or .007 of a second.
                case "GETDATE": return new Token(TokenKind.Raw, "NOW(3)");
                case "GETUTCDATE": return new Token(TokenKind.Raw, "UTC_TIMESTAMP(3)");
                // MariaDB's UUID() returns a time-based version 1 value, unlike SQL Server's
                // NEWID(), which returns a random one, so successive values here share most of
                // their digits.
                case "NEWID": return new Token(TokenKind.Raw, "UUID()");
                case "CAST":
                {
                    int asIndex = args.FindLastIndex(t => t.Is("AS"));
                    if (asIndex < 0) return null;
                    var expr = args.GetRange(0, asIndex);
                    var type = args.GetRange(asIndex + 1, args.Count - asIndex - 1);
                    return CastTo(expr, type);
                }
                case "CONVERT":
                {
                    var parts = SplitOn(args, ",");
                    if (parts.Count < 2) return null;
                    var type = parts[0];
                    var expr = parts[1];
                    if (parts.Count == 3 && type.Count > 0)
                    {
                        string format = DateStyle(Render(parts[2]));
                        string typeName = type[0].Text.ToLowerInvariant();
                        if (typeName.Contains("char"))
                        {
                            Token formatted = Call("DATE_FORMAT", Join(new List<List<Token>> { expr, new List<Token> { new Token(TokenKind.Raw, format) } }, ","));
                            if (type.Count > 1 && type[1].Kind == TokenKind.Group && !Render(type[1].Items).Equals("max", StringComparison.OrdinalIgnoreCase))
                                return Call("LEFT", new List<Token> { formatted, new Token(TokenKind.Sym, ","), new Token(TokenKind.Raw, Render(type[1].Items)) });
                            return formatted;
                        }
                        if (typeName.StartsWith("date") || typeName == "smalldatetime")
                            return CastTo(new List<Token> { Call("STR_TO_DATE", Join(new List<List<Token>> { expr, new List<Token> { new Token(TokenKind.Raw, format) } }, ",")) }, type);
                    }
                    return CastTo(expr, type);
                }
                case "DATEPART":
                {
                    var parts = SplitOn(args, ",");
                    if (parts.Count != 2 || parts[0].Count != 1) return null;
                    string function = DatePart(parts[0][0].Text);
                    return Call(function, parts[1]);
                }
                default: return null;
            }
        }

        static Token CastTo(List<Token> expr, List<Token> type)
        {
            string typeName = type.Count > 0 ? type[0].Text.ToLowerInvariant() : "";
            string args = type.Count > 1 && type[1].Kind == TokenKind.Group ? Render(type[1].Items) : null;
            string target;
            switch (typeName)
            {
                case "bit":
                    // SQL Server: any non-zero value is 1. MariaDB has no bit cast: (x) <> 0 gives 1/0.
                    return new Token(TokenKind.Group, null, new List<Token> { new Token(TokenKind.Group, null, expr), new Token(TokenKind.Raw, "<> 0") });
                case "float": target = "DOUBLE"; break;
                case "real": target = "FLOAT"; break;
                // All integer casts map to SIGNED, a 64-bit value, so a result out of the target's
                // range comes through unchanged. SQL Server raises an arithmetic overflow error
                // for such values, for example 300 cast to tinyint or -1 cast to tinyint.
                case "int": case "bigint": case "smallint": case "tinyint": case "integer": target = "SIGNED"; break;
                case "decimal": case "numeric": target = "DECIMAL(" + (args ?? "18,0") + ")"; break;
                case "money": target = "DECIMAL(19,4)"; break;
                case "char": case "nchar": case "varchar": case "nvarchar":
                    // Without a length this casts to CHAR and keeps the whole text, unlike SQL
                    // Server, where CAST or CONVERT to char or varchar without a length gives at
                    // most 30 characters.
                    target = args == null || args.Equals("max", StringComparison.OrdinalIgnoreCase) ? "CHAR" : "CHAR(" + args + ")"; break;
                case "text": case "ntext": target = "CHAR"; break;
                case "uniqueidentifier": target = "CHAR(36)"; break;
                case "date": target = "DATE"; break;
                case "datetime": target = "DATETIME(3)"; break;
                case "datetime2": target = "DATETIME(6)"; break;
                case "smalldatetime": target = "DATETIME"; break;
                case "time": target = "TIME(6)"; break;
                case "varbinary": case "binary": target = "BINARY"; break;
                default: throw new NotSupportedException("CAST/CONVERT to " + typeName + " is not supported by the stand-in.");
            }
            var items = new List<Token>(expr) { new Token(TokenKind.Word, "AS"), new Token(TokenKind.Raw, target) };
            return Call("CAST", items);
        }

        static string DateStyle(string style)
        {
            switch (style)
            {
                case "105": return "'%d-%m-%Y'";
                case "103": return "'%d/%m/%Y'";
                case "104": return "'%d.%m.%Y'";
                case "101": return "'%m/%d/%Y'";
                case "102": return "'%Y.%m.%d'";
                case "112": return "'%Y%m%d'";
                case "23": return "'%Y-%m-%d'";
                case "108": case "8": return "'%H:%i:%s'";
                case "120": case "20": return "'%Y-%m-%d %H:%i:%s'";
                // Only these CONVERT styles are mapped, and any other style throws
                // NotSupportedException, whereas SQL Server accepts many more date and time
                // styles.
                default: throw new NotSupportedException("CONVERT style " + style + " is not supported by the stand-in.");
            }
        }

        static string DatePart(string part)
        {
            switch (part.ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "YEAR";
                case "quarter": case "qq": case "q": return "QUARTER";
                case "month": case "mm": case "m": return "MONTH";
                case "dayofyear": case "dy": case "y": return "DAYOFYEAR";
                case "day": case "dd": case "d": return "DAY";
                case "weekday": case "dw": case "w": return "DAYOFWEEK";
                case "hour": case "hh": return "HOUR";
                case "minute": case "mi": case "n": return "MINUTE";
                case "second": case "ss": case "s": return "SECOND";
                // Parts such as week, iso_week, millisecond, microsecond, nanosecond and tzoffset
                // throw NotSupportedException here, though SQL Server's DATEPART accepts them.
                default: throw new NotSupportedException("DATEPART " + part + " is not supported by the stand-in.");
            }
        }

        /// <summary>'a' + b + RIGHT(...) (any operand a string) becomes CONCAT('a', b, RIGHT(...)).</summary>
        static List<Token> Concatenation(List<Token> tokens)
        {
            if (!tokens.Any(t => t.IsSym("+"))) return tokens;
            var result = new List<Token>();
            int i = 0;
            while (i < tokens.Count)
            {
                if (IsExpressionBoundary(tokens, i))
                {
                    result.Add(tokens[i]);
                    i++;
                    continue;
                }
                int end = i;
                while (end < tokens.Count && !IsExpressionBoundary(tokens, end)) end++;
                List<Token> region = tokens.GetRange(i, end - i);
                var operands = SplitOn(region, "+");
                if (operands.Count > 1 && operands.All(o => o.Count > 0) && operands.Any(IsStringOperand))
                    result.Add(Call("CONCAT", Join(operands, ",")));
                else
                    result.AddRange(region);
                i = end;
            }
            return result;
        }

        static bool IsExpressionBoundary(List<Token> tokens, int i)
        {
            Token t = tokens[i];
            if (t.Kind == TokenKind.Sym)
                return t.Text == "," || t.Text == "=" || t.Text == "<>" || t.Text == "!=" || t.Text == "<" || t.Text == ">" || t.Text == "<=" || t.Text == ">=";
            if (t.Kind != TokenKind.Word) return false;
            if (t.Is("LEFT", "RIGHT")) return !(i + 1 < tokens.Count && tokens[i + 1].Kind == TokenKind.Group);
            return ExpressionBoundaries.Contains(t.Text);
        }

        static bool IsStringOperand(List<Token> operand)
        {
            Token first = operand[0];
            double number;
            // T-SQL reads '5' + 1 as a number: only a text literal makes '+' a concatenation.
            if (operand.Count == 1 && first.Kind == TokenKind.Str) return !double.TryParse(first.StrValue, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
            if (operand.Count == 1 && first.Kind == TokenKind.Group && first.Text == null && first.Items.Count > 0)
                return SplitOn(first.Items, "+").Any(o => o.Count > 0 && IsStringOperand(o));
            if (operand.Count != 2 || first.Kind != TokenKind.Word || operand[1].Kind != TokenKind.Group) return false;
            List<Token> args = operand[1].Items;
            if (StringFunctions.Contains(first.Text)) return true;
            if (first.Is("CAST"))
            {
                int asIndex = args.FindLastIndex(t => t.Is("AS"));
                return asIndex >= 0 && asIndex + 1 < args.Count && args[asIndex + 1].Text.ToLowerInvariant().Contains("char");
            }
            if (first.Is("CONVERT")) return args.Count > 0 && args[0].Kind == TokenKind.Word && args[0].Text.ToLowerInvariant().Contains("char");
            if (first.Is("ISNULL", "COALESCE")) return args.Any(t => t.Kind == TokenKind.Str);
            return false;
        }

        static readonly HashSet<string> SelectListEnds = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "FROM", "INTO", "WHERE", "GROUP", "HAVING", "ORDER", "UNION", "EXCEPT", "INTERSECT", "OPTION"
        };

        /// <summary>Select items written alias = expr, and 'alias' column names, become expr AS `alias`.</summary>
        static List<Token> SelectItems(List<Token> tokens, Context ctx)
        {
            var result = new List<Token>(tokens.Count);
            int i = 0;
            while (i < tokens.Count)
            {
                Token t = tokens[i];
                result.Add(t);
                i++;
                if (!t.Is("SELECT")) continue;
                while (i < tokens.Count && (tokens[i].Is("DISTINCT", "ALL") || tokens[i].Is("TOP")))
                {
                    result.Add(tokens[i]);
                    if (tokens[i].Is("TOP") && i + 1 < tokens.Count) { i++; result.Add(tokens[i]); }
                    i++;
                }
                int end = i;
                while (end < tokens.Count && !(tokens[end].Kind == TokenKind.Word && (SelectListEnds.Contains(tokens[end].Text) || tokens[end].Is("SELECT")))) end++;
                var items = SplitOn(tokens.GetRange(i, end - i), ",");
                foreach (var item in items)
                {
                    if (item.Count >= 3 && (item[0].IsName || item[0].Kind == TokenKind.Str) && item[1].IsSym("=") && !ExpressionBoundaries.Contains(item[0].Text ?? ""))
                    {
                        string alias = item[0].Kind == TokenKind.Str ? item[0].StrValue : item[0].Text;
                        item.RemoveRange(0, 2);
                        item.Add(new Token(TokenKind.Word, "AS"));
                        item.Add(new Token(TokenKind.Quoted, alias));
                    }
                    else if (item.Count >= 2 && item[item.Count - 1].Kind == TokenKind.Str && item[item.Count - 2].Is("AS"))
                        item[item.Count - 1] = new Token(TokenKind.Quoted, item[item.Count - 1].StrValue);
                    if (item.Count >= 2 && item[item.Count - 2].Is("AS") && IsBitCast(item))
                        ctx.BitColumns.Add(item[item.Count - 1].Text);
                }
                result.AddRange(Join(items, ","));
                i = end;
            }
            return result;
        }

        static bool IsBitCast(List<Token> item)
        {
            for (int i = 0; i + 1 < item.Count; i++)
                if (item[i].Is("CAST") && item[i + 1].Kind == TokenKind.Group && item[i + 1].Items.Count > 0 && item[i + 1].Items[item[i + 1].Items.Count - 1].Is("bit"))
                    return true;
            return false;
        }

        /// <summary>SELECT TOP n / TOP (n) ... becomes SELECT ... LIMIT n (in parentheses when a UNION follows).</summary>
        static List<Token> Top(List<Token> tokens)
        {
            for (int i = 0; i < tokens.Count; i++)
            {
                if (!tokens[i].Is("SELECT")) continue;
                int top = i + 1;
                if (top < tokens.Count && tokens[top].Is("DISTINCT", "ALL")) top++;
                if (top + 1 >= tokens.Count || !tokens[top].Is("TOP")) continue;
                Token count = tokens[top + 1];
                string limit = count.Kind == TokenKind.Group ? Render(count.Items) : count.Text;
                int removed = 2;
                // TOP ... PERCENT throws NotSupportedException in this stub, unlike SQL Server,
                // which returns that percentage of the rows. TOP ... WITH TIES is not recognised
                // either and is left in the output as it stands.
                if (top + 2 < tokens.Count && tokens[top + 2].Is("PERCENT")) throw new NotSupportedException("TOP ... PERCENT is not supported by the stand-in.");
                tokens = new List<Token>(tokens);
                tokens.RemoveRange(top, removed);
                int end = i + 1;
                while (end < tokens.Count && !tokens[end].Is("UNION", "EXCEPT", "INTERSECT")) end++;
                tokens.Insert(end, new Token(TokenKind.Raw, "LIMIT " + limit));
                if (end < tokens.Count - 1 || i > 0 && tokens[i - 1].Is("UNION", "ALL", "EXCEPT", "INTERSECT"))
                {
                    var query = tokens.GetRange(i, end + 1 - i);
                    tokens.RemoveRange(i, end + 1 - i);
                    tokens.Insert(i, new Token(TokenKind.Group, null, query));
                }
            }
            return tokens;
        }

        // ---------------------------------------------------------------- output

        static string Render(List<Token> tokens)
        {
            var sb = new StringBuilder();
            Token prev = null;
            foreach (Token t in tokens)
            {
                bool space = prev != null
                    && !prev.IsSym(".") && !t.IsSym(".") && !t.IsSym(",")
                    && !(t.Kind == TokenKind.Group && t.Text == null && prev.Kind == TokenKind.Word && !ExpressionBoundaries.Contains(prev.Text));
                if (space) sb.Append(' ');
                switch (t.Kind)
                {
                    case TokenKind.Quoted: sb.Append('`').Append(t.Text.Replace("`", "``")).Append('`'); break;
                    case TokenKind.Group: sb.Append(t.Text).Append('(').Append(Render(t.Items)).Append(')'); break;
                    // A backslash is a plain character in T-SQL and an escape in MariaDB strings.
                    case TokenKind.Str: sb.Append(t.Text.Replace("\\", "\\\\")); break;
                    default: sb.Append(t.Text); break;
                }
                prev = t;
            }
            return sb.ToString();
        }
    }
}
