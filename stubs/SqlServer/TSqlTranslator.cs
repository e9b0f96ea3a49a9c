// Stand-in for Microsoft SQL Server (the T-SQL dialect): rewrites the SQL Server statements this
// project sends (LINQ to SQL in its Sql2008 mode, DNN's DAL, the module scripts) into SQLite SQL.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServer.StandIn
{
    /// <summary>
    /// Turns a T-SQL batch into SQLite statements: statement separators and GO, [dbo]. and DNN's
    /// {databaseOwner}{objectQualifier} tokens, N'..', TOP / OFFSET..FETCH to LIMIT, CONVERT to CAST,
    /// SCOPE_IDENTITY / @@IDENTITY / @@ROWCOUNT, ISNULL, string + next to a string, DATEADD-style date
    /// parts, IF (cond) INSERT/UPDATE/DELETE, and CREATE TABLE / INDEX options and types.
    /// </summary>
    public static class TSqlTranslator
    {
        private enum Kind { Space, Comment, Word, Quoted, String, Number, Param, Punct }

        private sealed class Tok
        {
            public Kind Kind;
            public string Text;
            public Tok(Kind kind, string text) { Kind = kind; Text = text; }
            public string Upper { get { return Kind == Kind.Word ? Text.ToUpperInvariant() : Kind == Kind.Quoted ? Text.Substring(1, Text.Length - 2).ToUpperInvariant() : Text; } }
            public bool Is(string word) { return (Kind == Kind.Word || Kind == Kind.Quoted) && string.Equals(Upper, word, StringComparison.Ordinal); }
            public bool IsPunct(string p) { return Kind == Kind.Punct && Text == p; }
            public override string ToString() { return Text; }
        }

        private static readonly Regex goSeparator = new Regex(@"^\s*GO\s*;?\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);

        private static readonly HashSet<string> statementWords = new HashSet<string>
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "DROP", "ALTER", "DECLARE", "IF", "EXEC", "EXECUTE", "SET", "TRUNCATE", "PRINT"
        };

        public static string Translate(string sql, Func<string, bool> isStringParameter)
        {
            if (string.IsNullOrEmpty(sql)) return sql;
            // DNN tokens that reached the provider unreplaced: owner dbo, no qualifier.
            sql = sql.Replace("{databaseOwner}", "").Replace("{objectQualifier}", "");
            isStringParameter = isStringParameter ?? (n => false);

            var result = new List<string>();
            foreach (var batch in goSeparator.Split(sql))
            {
                var tokens = Lex(batch);
                foreach (var statement in SplitStatements(tokens))
                {
                    var translated = TranslateStatement(statement, isStringParameter);
                    if (translated != null) result.AddRange(translated);
                }
            }
            return string.Join(";\n", result.Where(s => s.Trim().Length > 0));
        }

        #region Lexer

        private static List<Tok> Lex(string s)
        {
            var list = new List<Tok>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                    list.Add(new Tok(Kind.Space, s.Substring(start, i - start)));
                }
                else if (c == '-' && i + 1 < s.Length && s[i + 1] == '-')
                {
                    while (i < s.Length && s[i] != '\n') i++;
                    list.Add(new Tok(Kind.Comment, s.Substring(start, i - start)));
                }
                else if (c == '/' && i + 1 < s.Length && s[i + 1] == '*')
                {
                    int end = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? s.Length : end + 2;
                    list.Add(new Tok(Kind.Comment, s.Substring(start, i - start)));
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\''))
                {
                    if (c != '\'') { i++; start = i; }
                    i++;
                    while (i < s.Length)
                    {
                        if (s[i] == '\'')
                        {
                            if (i + 1 < s.Length && s[i + 1] == '\'') { i += 2; continue; }
                            i++;
                            break;
                        }
                        i++;
                    }
                    list.Add(new Tok(Kind.String, s.Substring(start, i - start)));
                }
                else if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    i++;
                    while (i < s.Length)
                    {
                        if (s[i] == close)
                        {
                            if (i + 1 < s.Length && s[i + 1] == close) { i += 2; continue; }
                            i++;
                            break;
                        }
                        i++;
                    }
                    list.Add(new Tok(Kind.Quoted, s.Substring(start, i - start)));
                }
                else if (c == '@')
                {
                    i++;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                    list.Add(new Tok(Kind.Param, s.Substring(start, i - start)));
                }
                else if (char.IsLetter(c) || c == '_' || c == '#')
                {
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '$')) i++;
                    list.Add(new Tok(Kind.Word, s.Substring(start, i - start)));
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
                {
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < s.Length && (s[i] == 'e' || s[i] == 'E') && i + 1 < s.Length && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
                    {
                        i += 2;
                        while (i < s.Length && char.IsDigit(s[i])) i++;
                    }
                    list.Add(new Tok(Kind.Number, s.Substring(start, i - start)));
                }
                else
                {
                    i++;
                    list.Add(new Tok(Kind.Punct, c.ToString()));
                }
            }
            return list;
        }

        private static bool Significant(Tok t) { return t.Kind != Kind.Space && t.Kind != Kind.Comment; }

        private static int NextSig(List<Tok> t, int i)
        {
            for (i++; i < t.Count; i++) if (Significant(t[i])) return i;
            return -1;
        }

        private static int PrevSig(List<Tok> t, int i)
        {
            for (i--; i >= 0; i--) if (Significant(t[i])) return i;
            return -1;
        }

        /// <summary>Index of the parenthesis closing the one at <paramref name="open"/>.</summary>
        private static int Close(List<Tok> t, int open)
        {
            int depth = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (t[i].IsPunct("(")) depth++;
                else if (t[i].IsPunct(")") && --depth == 0) return i;
            }
            throw new InvalidOperationException("Unbalanced parentheses in SQL.");
        }

        private static string Text(IEnumerable<Tok> t) { return string.Concat(t.Select(x => x.Text)); }

        #endregion

        #region Statements

        /// <summary>Splits at ';' and where T-SQL starts a new statement without one.</summary>
        private static List<List<Tok>> SplitStatements(List<Tok> tokens)
        {
            var statements = new List<List<Tok>>();
            var current = new List<Tok>();
            string head = null;          // statement word of the current statement (for IF: its body)
            bool inIfCondition = false;  // IF seen, its statement not yet
            bool insertBody = false;     // INSERT: VALUES or SELECT seen
            int depth = 0;
            Tok prev = null;

            foreach (var t in tokens)
            {
                if (t.IsPunct("(")) depth++;
                else if (t.IsPunct(")")) depth--;

                if (depth == 0 && t.IsPunct(";"))
                {
                    statements.Add(current);
                    current = new List<Tok>();
                    head = null; inIfCondition = false; insertBody = false; prev = null;
                    continue;
                }

                if (depth == 0 && t.Kind == Kind.Word && statementWords.Contains(t.Upper))
                {
                    string w = t.Upper;
                    string p = prev == null ? null : prev.Upper;
                    bool starts;
                    if (head == null || inIfCondition) starts = false;
                    else if (w == "SELECT") starts = !(p == "UNION" || p == "ALL" || p == "EXCEPT" || p == "INTERSECT" || p == "AS" || p == "(" || (head == "INSERT" && !insertBody) || head == "CREATE");
                    else if (w == "SET") starts = !(head == "UPDATE" || p == "DELETE" || p == "UPDATE");
                    else if (w == "UPDATE" || w == "DELETE") starts = p != "ON";
                    else starts = true;

                    if (starts)
                    {
                        statements.Add(current);
                        current = new List<Tok>();
                        head = null;
                    }
                    if (head == null) { head = w; inIfCondition = w == "IF"; insertBody = false; }
                    else if (inIfCondition && w != "SELECT") { head = w; inIfCondition = false; }
                    else if (head == "INSERT" && w == "SELECT") insertBody = true;
                }
                if (depth == 0 && head == "INSERT" && t.Is("VALUES")) insertBody = true;
                if (head == null && t.Kind == Kind.Word) head = t.Upper;

                current.Add(t);
                if (Significant(t)) prev = t;
            }
            statements.Add(current);
            return statements.Where(s => s.Any(Significant)).ToList();
        }

        private static IEnumerable<string> TranslateStatement(List<Tok> t, Func<string, bool> isStringParameter)
        {
            int f = NextSig(t, -1);
            string first = t[f].Upper;
            int s2 = NextSig(t, f);
            string second = s2 < 0 ? "" : t[s2].Upper;

            // Session options of SQL Server scripts have no SQLite meaning.
            if (first == "SET") return null;
            // Constraints added after the table (foreign keys, checks) are not enforced here.
            if (first == "ALTER" && second == "TABLE" && t.Any(x => x.Is("CONSTRAINT"))) return null;
            if (first == "DECLARE" || first == "EXEC" || first == "EXECUTE")
                throw new NotSupportedException("The SQL Server stand-in cannot run " + first + " statements: " + Text(t));

            RewriteExpressions(t, isStringParameter);

            var extra = new List<string>();
            if (first == "CREATE") RewriteCreate(t, extra);
            if (first == "IF") t = RewriteIf(t);

            RewriteTop(t);
            RewriteOffsetFetch(t);

            var list = new List<string> { Text(t) };
            list.AddRange(extra);
            return list;
        }

        /// <summary>
        /// IF cond INSERT .. VALUES (..) / UPDATE / DELETE: the condition moves into the statement.
        /// </summary>
        private static List<Tok> RewriteIf(List<Tok> t)
        {
            int ifAt = NextSig(t, -1);
            int body = -1, depth = 0;
            for (int i = ifAt + 1; i < t.Count; i++)
            {
                if (t[i].IsPunct("(")) depth++;
                else if (t[i].IsPunct(")")) depth--;
                else if (depth == 0 && (t[i].Is("INSERT") || t[i].Is("UPDATE") || t[i].Is("DELETE"))) { body = i; break; }
            }
            if (body < 0) throw new NotSupportedException("The SQL Server stand-in runs IF only before INSERT, UPDATE or DELETE: " + Text(t));

            var cond = Text(t.GetRange(ifAt + 1, body - ifAt - 1)).Trim();
            var stmt = t.GetRange(body, t.Count - body);
            if (stmt[0].Is("INSERT"))
            {
                int values = stmt.FindIndex(x => x.Is("VALUES"));
                if (values < 0) throw new NotSupportedException("IF .. INSERT without VALUES: " + Text(t));
                int open = NextSig(stmt, values);
                int close = Close(stmt, open);
                var vals = stmt.GetRange(open + 1, close - open - 1);
                var rebuilt = stmt.Take(values).ToList();
                rebuilt.Add(new Tok(Kind.Word, "SELECT "));
                rebuilt.AddRange(vals);
                rebuilt.Add(new Tok(Kind.Word, " WHERE " + cond));
                rebuilt.AddRange(stmt.Skip(close + 1));
                return rebuilt;
            }
            depth = 0;
            for (int i = 0; i < stmt.Count; i++)
            {
                if (stmt[i].IsPunct("(")) depth++;
                else if (stmt[i].IsPunct(")")) depth--;
                else if (depth == 0 && stmt[i].Is("WHERE"))
                {
                    stmt.Insert(i + 1, new Tok(Kind.Punct, " ("));
                    stmt.Add(new Tok(Kind.Word, ") AND " + cond));
                    return stmt;
                }
            }
            stmt.Add(new Tok(Kind.Word, " WHERE " + cond));
            return stmt;
        }

        #endregion

        #region Expressions

        private static void RewriteExpressions(List<Tok> t, Func<string, bool> isStringParameter)
        {
            for (int i = 0; i < t.Count; i++)
            {
                var tok = t[i];
                int n = NextSig(t, i);
                var next = n < 0 ? null : t[n];

                // [dbo].X / dbo.X: SQLite has one schema per file.
                if (tok.Is("DBO") && next != null && next.IsPunct(".") && n == i + 1)
                {
                    t.RemoveRange(i, 2);
                    i--;
                    continue;
                }
                // WITH (NOLOCK), WITH (PAD_INDEX = ..) after a table or constraint.
                if (tok.Is("WITH") && next != null && next.IsPunct("(") && PrevSig(t, i) >= 0)
                {
                    int close = Close(t, n);
                    t.RemoveRange(i, close - i + 1);
                    i--;
                    continue;
                }
                if (tok.Kind == Kind.Param)
                {
                    string u = tok.Text.ToUpperInvariant();
                    // changes() counts only the rows written by the last INSERT, UPDATE or DELETE.
                    // SQL Server's @@ROWCOUNT also counts the rows a SELECT returned.
                    if (u == "@@ROWCOUNT") t[i] = new Tok(Kind.Word, "changes()");
                    else if (u == "@@IDENTITY") t[i] = new Tok(Kind.Word, "last_insert_rowid()");
                    continue;
                }
                // Only a string literal, or a parameter the callback reports as text, turns + into
                // ||. Two text columns keep +, which SQLite treats as numeric addition, while SQL
                // Server concatenates them.
                if (tok.Kind == Kind.Punct && tok.Text == "+")
                {
                    int p = PrevSig(t, i);
                    if ((p >= 0 && IsStringOperand(t[p], isStringParameter)) || (next != null && IsStringOperand(next, isStringParameter)))
                        t[i] = new Tok(Kind.Punct, "||");
                    continue;
                }
                if (tok.Kind != Kind.Word || next == null || !next.IsPunct("(")) continue;

                switch (tok.Upper)
                {
                    case "SCOPE_IDENTITY": t[i] = new Tok(Kind.Word, "last_insert_rowid"); break;
                    case "ISNULL": t[i] = new Tok(Kind.Word, "IFNULL"); break;
                    case "LEFT": t[i] = new Tok(Kind.Word, "TSQL_LEFT"); break;
                    case "RIGHT": t[i] = new Tok(Kind.Word, "TSQL_RIGHT"); break;
                    case "DATEADD":
                    case "DATEDIFF":
                    case "DATEPART":
                    case "DATENAME":
                        {
                            int part = NextSig(t, n);
                            if (part >= 0 && (t[part].Kind == Kind.Word || t[part].Kind == Kind.Quoted))
                                t[part] = new Tok(Kind.String, "'" + t[part].Upper.ToLowerInvariant() + "'");
                            break;
                        }
                    case "CONVERT": RewriteConvert(t, i, n); break;
                    case "CAST": RewriteCast(t, n); break;
                }
            }
        }

        private static bool IsStringOperand(Tok t, Func<string, bool> isStringParameter)
        {
            return t.Kind == Kind.String || (t.Kind == Kind.Param && isStringParameter(t.Text));
        }

        /// <summary>CONVERT(type, expr [, style]) to CAST(expr AS type).</summary>
        private static void RewriteConvert(List<Tok> t, int at, int open)
        {
            int close = Close(t, open);
            // Any style argument after the expression is dropped. CONVERT with a style code
            // therefore gives SQLite's plain CAST text instead of SQL Server's styled output.
            var parts = SplitArguments(t, open, close);
            var type = parts[0];
            var rebuilt = new List<Tok> { new Tok(Kind.Word, "CAST"), new Tok(Kind.Punct, "(") };
            rebuilt.AddRange(parts[1]);
            rebuilt.Add(new Tok(Kind.Word, " AS " + MapType(Text(type).Trim())));
            rebuilt.Add(new Tok(Kind.Punct, ")"));
            t.RemoveRange(at, close - at + 1);
            t.InsertRange(at, rebuilt);
        }

        /// <summary>CAST(expr AS sqlServerType): the type is mapped to its SQLite affinity.</summary>
        private static void RewriteCast(List<Tok> t, int open)
        {
            int close = Close(t, open);
            int depth = 0;
            for (int i = open + 1; i < close; i++)
            {
                if (t[i].IsPunct("(")) depth++;
                else if (t[i].IsPunct(")")) depth--;
                else if (depth == 0 && t[i].Is("AS"))
                {
                    var type = Text(t.GetRange(i + 1, close - i - 1)).Trim();
                    if (type.StartsWith("TEXT", StringComparison.Ordinal) || type == "INTEGER" || type == "REAL" || type == "NUMERIC" || type == "BLOB") return;
                    t.RemoveRange(i + 1, close - i - 1);
                    t.Insert(i + 1, new Tok(Kind.Word, " " + MapType(type)));
                    return;
                }
            }
        }

        private static List<List<Tok>> SplitArguments(List<Tok> t, int open, int close)
        {
            var parts = new List<List<Tok>> { new List<Tok>() };
            int depth = 0;
            for (int i = open + 1; i < close; i++)
            {
                if (t[i].IsPunct("(")) depth++;
                else if (t[i].IsPunct(")")) depth--;
                if (depth == 0 && t[i].IsPunct(",")) { parts.Add(new List<Tok>()); continue; }
                parts[parts.Count - 1].Add(t[i]);
            }
            return parts;
        }

        /// <summary>SQL Server type name to the SQLite type that keeps the value's meaning.</summary>
        private static string MapType(string type)
        {
            string name = Regex.Replace(type, @"[\[\]]", "");
            name = Regex.Replace(name, @"\s*\(.*\)\s*$", "").Trim().ToUpperInvariant();
            switch (name)
            {
                case "INT": case "BIGINT": case "SMALLINT": case "TINYINT": case "BIT":
                    return "INTEGER";
                case "FLOAT": case "REAL":
                    return "REAL";
                case "DECIMAL": case "NUMERIC": case "MONEY": case "SMALLMONEY":
                    return "NUMERIC";
                case "VARBINARY": case "BINARY": case "IMAGE": case "ROWVERSION": case "TIMESTAMP":
                    return "BLOB";
                default:
                    // Character, date and time, uniqueidentifier and xml values are kept as text.
                    return "TEXT";
            }
        }

        /// <summary>SELECT [DISTINCT] TOP (n) / TOP n .. to SELECT .. LIMIT n, for every SELECT.</summary>
        private static void RewriteTop(List<Tok> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("SELECT")) continue;
                int top = NextSig(t, i);
                if (top >= 0 && t[top].Is("DISTINCT")) top = NextSig(t, top);
                if (top < 0 || !t[top].Is("TOP")) continue;

                int valueStart = NextSig(t, top), valueEnd;
                string limit;
                if (t[valueStart].IsPunct("("))
                {
                    valueEnd = Close(t, valueStart);
                    limit = Text(t.GetRange(valueStart, valueEnd - valueStart + 1));
                }
                else
                {
                    valueEnd = valueStart;
                    limit = t[valueStart].Text;
                }
                int after = NextSig(t, valueEnd);
                // TOP n PERCENT is removed with no LIMIT added, so every row comes back, where SQL
                // Server returns only that share of the rows.
                if (after >= 0 && t[after].Is("PERCENT")) { valueEnd = after; limit = null; }
                t.RemoveRange(top, valueEnd - top + 1);
                if (limit == null) continue;

                // The SELECT ends where its parenthesis closes, or at the end of the statement.
                int depth = 0, end = t.Count;
                for (int j = i + 1; j < t.Count; j++)
                {
                    if (t[j].IsPunct("(")) depth++;
                    else if (t[j].IsPunct(")") && depth-- == 0) { end = j; break; }
                }
                t.Insert(end, new Tok(Kind.Word, " LIMIT " + limit + " "));
            }
        }

        /// <summary>OFFSET n ROWS [FETCH NEXT m ROWS ONLY] to LIMIT m OFFSET n.</summary>
        private static void RewriteOffsetFetch(List<Tok> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("OFFSET")) continue;
                int rows = i + 1;
                while (rows < t.Count && !(t[rows].Is("ROWS") || t[rows].Is("ROW"))) rows++;
                if (rows >= t.Count) continue;
                string offset = Text(t.GetRange(i + 1, rows - i - 1)).Trim();
                string limit = "-1";
                int end = rows;
                int fetch = NextSig(t, rows);
                if (fetch >= 0 && t[fetch].Is("FETCH"))
                {
                    int from = NextSig(t, fetch) + 1;
                    int to = from;
                    while (to < t.Count && !(t[to].Is("ROWS") || t[to].Is("ROW"))) to++;
                    limit = Text(t.GetRange(from, to - from)).Trim();
                    end = NextSig(t, to);
                }
                t.RemoveRange(i, end - i + 1);
                t.Insert(i, new Tok(Kind.Word, "LIMIT " + limit + " OFFSET " + offset));
            }
        }

        #endregion

        #region DDL

        /// <summary>
        /// CREATE TABLE / INDEX: drops storage options, makes IDENTITY columns rowid aliases, gives
        /// rowversion columns a value that changes on every update, and makes text compare without
        /// case as SQL Server's default collation does.
        /// </summary>
        private static void RewriteCreate(List<Tok> t, List<string> extra)
        {
            t.RemoveAll(x => x.Is("CLUSTERED") || x.Is("NONCLUSTERED"));
            for (int i = 0; i < t.Count; i++)
            {
                // ON [PRIMARY] / TEXTIMAGE_ON [PRIMARY]: SQL Server file groups.
                if (!(t[i].Is("ON") || t[i].Is("TEXTIMAGE_ON"))) continue;
                int p = NextSig(t, i), b = PrevSig(t, i);
                int k = p < 0 ? -1 : NextSig(t, p);
                if (p >= 0 && t[p].Is("PRIMARY") && !(k >= 0 && t[k].Is("KEY")) && b >= 0 && t[b].IsPunct(")"))
                {
                    t.RemoveRange(i, p - i + 1);
                    i--;
                }
            }

            int kw = NextSig(t, NextSig(t, -1));
            if (kw < 0 || !t[kw].Is("TABLE")) return;
            int nameAt = NextSig(t, kw);
            string table = t[nameAt].Text;
            int open = NextSig(t, nameAt);
            int close = Close(t, open);

            // Column definitions: name, type, then options, up to a ',' at depth 1.
            var columns = new List<int>();
            int depth = 0;
            bool expectColumn = true;
            for (int i = open; i < close; i++)
            {
                if (t[i].IsPunct("(")) { depth++; if (depth == 1) { expectColumn = true; continue; } }
                else if (t[i].IsPunct(")")) depth--;
                if (depth == 1 && t[i].IsPunct(",")) { expectColumn = true; continue; }
                if (depth == 1 && expectColumn && Significant(t[i])) { columns.Add(i); expectColumn = false; }
            }

            for (int c = columns.Count - 1; c >= 0; c--)
            {
                int col = columns[c];
                var name = t[col];
                if (name.Is("CONSTRAINT") || name.Is("PRIMARY") || name.Is("UNIQUE") || name.Is("FOREIGN") || name.Is("CHECK")) continue;
                int type = NextSig(t, col);
                string typeName = t[type].Upper;
                int typeEnd = type;
                int n = NextSig(t, type);
                if (n >= 0 && t[n].IsPunct("("))
                {
                    int tclose = Close(t, n);
                    // nvarchar(max): SQLite takes only numbers in a type's parentheses.
                    if (t.GetRange(n, tclose - n + 1).Any(x => x.Is("MAX"))) t.RemoveRange(n, tclose - n + 1);
                    else typeEnd = tclose;
                }
                close = Close(t, open);
                int optEnd = FindColumnEnd(t, typeEnd, close);

                int identity = -1;
                for (int i = typeEnd + 1; i < optEnd; i++) if (t[i].Is("IDENTITY")) { identity = i; break; }
                if (identity >= 0)
                {
                    int idEnd = identity;
                    int p = NextSig(t, identity);
                    if (p >= 0 && t[p].IsPunct("(")) idEnd = Close(t, p);
                    // The seed and increment of IDENTITY(seed, increment) are dropped, so ids
                    // follow SQLite's AUTOINCREMENT numbering from 1 in steps of 1, whatever
                    // values SQL Server would have used.
                    t.RemoveRange(identity, idEnd - identity + 1);
                    t.RemoveRange(type, typeEnd - type + 1);
                    t.Insert(type, new Tok(Kind.Word, "INTEGER"));
                    // SQL Server never hands an identity value out twice: AUTOINCREMENT keeps SQLite from
                    // reusing a deleted row's id. It goes with the column's PRIMARY KEY (a table's
                    // "PRIMARY KEY (column)" moves onto the column).
                    int end = FindColumnEnd(t, type, Close(t, open)), primary = -1;
                    for (int i = type + 1; i < end; i++) if (t[i].Is("PRIMARY")) { primary = i; break; }
                    if (primary >= 0) t.Insert(NextSig(t, primary) + 1, new Tok(Kind.Word, " AUTOINCREMENT"));
                    else if (DropTablePrimaryKey(t, open)) t.Insert(type + 1, new Tok(Kind.Word, " PRIMARY KEY AUTOINCREMENT"));
                }
                else if (typeName == "ROWVERSION" || typeName == "TIMESTAMP")
                {
                    t.RemoveRange(type, typeEnd - type + 1);
                    // randomblob(8) gives a random, unordered value. SQL Server's rowversion rises
                    // across the database with every change, so ordering rows by this column does
                    // not hold here.
                    t.Insert(type, new Tok(Kind.Word, "BLOB DEFAULT (randomblob(8))"));
                    string column = name.Text;
                    string bare = Regex.Replace(table, @"[\[\]""]", "");
                    extra.Add("CREATE TRIGGER \"" + bare + "_" + Regex.Replace(column, @"[\[\]""]", "") + "_rowversion\" AFTER UPDATE ON " + table +
                              " FOR EACH ROW BEGIN UPDATE " + table + " SET " + column + " = randomblob(8) WHERE rowid = NEW.rowid; END");
                }
                else if (typeName == "NVARCHAR" || typeName == "VARCHAR" || typeName == "NCHAR" || typeName == "CHAR" || typeName == "NTEXT" || typeName == "TEXT" || typeName == "UNIQUEIDENTIFIER")
                {
                    // SQLite's NOCASE folds only ASCII letters, so accented and other non-ASCII
                    // letters still compare by case, unlike SQL Server's default case-insensitive
                    // collation.
                    t.Insert(typeEnd + 1, new Tok(Kind.Word, " COLLATE NOCASE"));
                }
            }
        }

        /// <summary>Removes the table's "[CONSTRAINT name] PRIMARY KEY (column)" of one column; false when it has none.</summary>
        private static bool DropTablePrimaryKey(List<Tok> t, int open)
        {
            int close = Close(t, open), depth = 0;
            for (int i = open + 1; i < close; i++)
            {
                if (t[i].IsPunct("(")) depth++;
                else if (t[i].IsPunct(")")) depth--;
                if (depth != 0 || !t[i].Is("PRIMARY")) continue;
                int list = NextSig(t, NextSig(t, i));
                int listClose = Close(t, list);
                if (t.GetRange(list, listClose - list).Count(x => x.Kind == Kind.Word || x.Kind == Kind.Quoted) != 1) return false;
                int start = PrevSig(t, i);
                if (PrevSig(t, start) >= 0 && t[PrevSig(t, start)].Is("CONSTRAINT")) start = PrevSig(t, start);
                else start = i;
                int from = PrevSig(t, start);
                if (!t[from].IsPunct(",")) return false;
                t.RemoveRange(from, FindColumnEnd(t, listClose, close) - from);
                return true;
            }
            return false;
        }

        private static int FindColumnEnd(List<Tok> t, int from, int tableClose)
        {
            int depth = 0;
            for (int i = from + 1; i < tableClose; i++)
            {
                if (t[i].IsPunct("(")) depth++;
                else if (t[i].IsPunct(")")) depth--;
                else if (depth == 0 && t[i].IsPunct(",")) return i;
            }
            return tableClose;
        }

        #endregion
    }
}
