// SqlServerStandIn: a stand-in for SQL Server (System.Data.SqlClient and EF6's SqlProviderServices),
// with SQLite (Mono.Data.Sqlite) underneath. It is named only in Web.config.
// This file: rewrites the T-SQL that EF 6.4.4 (manifest 2008), the program and the schema script
// send into SQLite's dialect. Only code outside string literals, quoted names and comments changes:
//   [dbo].                          dropped
//   N'..'                           '..'
//   INSERT [T]                      INSERT INTO [T]
//   DELETE [T]                      DELETE FROM [T]
//   a SELECT after INSERT .. VALUES (..), UPDATE or DELETE   gets a ';' before it
//   @@ROWCOUNT, scope_identity()    changes(), last_insert_rowid()
//   SELECT [DISTINCT] TOP (n) | TOP n ...   ... LIMIT n at the end of that SELECT (its closing
//                                   parenthesis, a ';' or the end of the text)
//   isnull(                         ifnull(
//   + beside a string literal       ||
//   nvarchar(max), nvarchar(n), varchar(n), nchar(n), ntext     TEXT (in CREATE TABLE: TEXT COLLATE
//                                   NOCASE, as SQL Server's default collation ignores case)
//   decimal(p, s), numeric(p, s)    REAL
//   INT IDENTITY(1,1) .. PRIMARY KEY      INTEGER .. PRIMARY KEY AUTOINCREMENT
// ROW_NUMBER() OVER, cast(x as int), REPLACE, MAX, bracketed names run on SQLite as they are.
using System;
using System.Collections.Generic;
using System.Text;

namespace SqlServerStandIn
{
    public static class TSqlToSqlite
    {
        private enum Kind { Space, Comment, String, Word, QuotedName, Number, Variable, Punct }

        private struct Token
        {
            public Kind Kind;
            public string Text;
            public Token(Kind kind, string text) { Kind = kind; Text = text; }
            public bool Is(string word) => Kind == Kind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
            public bool IsPunct(string p) => Kind == Kind.Punct && Text == p;
            public bool Significant => Kind != Kind.Space && Kind != Kind.Comment;
        }

        public static string Translate(string sql)
        {
            List<Token> t = Tokenize(sql ?? "");
            StringBuilder o = new StringBuilder(sql.Length + 32);
            Dictionary<int, string> limits = new Dictionary<int, string>();
            int depth = 0;
            string statement = null;     // first keyword of the current statement at depth 0
            bool sawValues = false;
            bool identity = false;       // an IDENTITY column waiting for its PRIMARY KEY
            int prev = -1;               // previous significant token

            for (int i = 0; i < t.Count; i++)
            {
                Token k = t[i];
                if (!k.Significant)
                {
                    o.Append(k.Text);
                    continue;
                }
                int next = Next(t, i);
                Token n = next < t.Count ? t[next] : new Token(Kind.Space, "");

                if ((k.Is("dbo") || (k.Kind == Kind.QuotedName && string.Equals(k.Text, "[dbo]", StringComparison.OrdinalIgnoreCase)))
                    && i + 1 < t.Count && t[i + 1].IsPunct("."))
                {
                    i++;
                    continue;
                }

                if (depth == 0 && k.Kind == Kind.Word)
                {
                    string word = k.Text.ToUpperInvariant();
                    bool starts = word == "INSERT" || word == "UPDATE" || word == "DELETE" || word == "CREATE" || word == "DROP" || word == "ALTER"
                        || (word == "SELECT" && ((statement == "INSERT" && sawValues) || statement == "UPDATE" || statement == "DELETE"));
                    if (starts && statement != null)
                    {
                        EndStatement(o, limits);
                        o.Append("; ");
                        statement = null;
                    }
                    if (statement == null)
                    {
                        statement = word;
                        sawValues = false;
                    }
                    if (word == "VALUES")
                    {
                        sawValues = true;
                    }
                }

                switch (k.Kind)
                {
                    case Kind.Word:
                        string w = k.Text.ToUpperInvariant();
                        if (w == "INSERT" && !n.Is("INTO"))
                        {
                            o.Append(k.Text).Append(" INTO");
                        }
                        else if (w == "DELETE" && !n.Is("FROM"))
                        {
                            o.Append(k.Text).Append(" FROM");
                        }
                        else if (w == "SELECT")
                        {
                            o.Append(k.Text);
                            int j = next;
                            if (j < t.Count && (t[j].Is("DISTINCT") || t[j].Is("ALL")))
                            {
                                o.Append(' ').Append(t[j].Text);
                                i = j;
                                j = Next(t, j);
                            }
                            if (j < t.Count && t[j].Is("TOP"))
                            {
                                int e = Next(t, j);
                                string limit;
                                if (e < t.Count && t[e].IsPunct("("))
                                {
                                    int close = Matching(t, e);
                                    limit = Translate(Join(t, e + 1, close));
                                    e = close;
                                }
                                else
                                {
                                    limit = t[e].Text;
                                }
                                // Only the count after TOP moves to LIMIT. A PERCENT or WITH TIES
                                // that follows is left in the text as it is, although SQL Server
                                // reads it as part of TOP.
                                limits[depth] = limit;
                                i = e;
                            }
                        }
                        else if (w == "ISNULL" && n.IsPunct("("))
                        {
                            o.Append("ifnull");
                        }
                        else if (w == "SCOPE_IDENTITY")
                        {
                            o.Append("last_insert_rowid");
                        }
                        else if (w == "NVARCHAR" || w == "VARCHAR" || w == "NCHAR" || w == "NTEXT")
                        {
                            // SQLite's NOCASE folds only the ASCII letters A to Z, while SQL
                            // Server's case-insensitive collation also matches other letters
                            // across case. TEXT takes no length, so a value longer than n is
                            // stored whole, where SQL Server raises a truncation error.
                            o.Append(statement == "CREATE" ? "TEXT COLLATE NOCASE" : "TEXT");
                            i = SkipParens(t, i, n, next);
                        }
                        else if (w == "DECIMAL" || w == "NUMERIC")
                        {
                            // REAL holds 8-byte floating-point values, so a decimal is not always
                            // kept exactly as SQL Server's decimal(p, s) keeps it.
                            o.Append("REAL");
                            i = SkipParens(t, i, n, next);
                        }
                        else if ((w == "INT" || w == "INTEGER" || w == "BIGINT") && n.Is("IDENTITY"))
                        {
                            // The seed and step inside IDENTITY(seed, step) are skipped. Keys then
                            // follow SQLite's AUTOINCREMENT rule, one more than the largest rowid
                            // used, rather than the given seed and step.
                            o.Append("INTEGER");
                            int after = Next(t, next);
                            i = after < t.Count && t[after].IsPunct("(") ? Matching(t, after) : next;
                            identity = true;
                        }
                        else if (w == "KEY" && identity && t[prev].Is("PRIMARY"))
                        {
                            o.Append(k.Text).Append(" AUTOINCREMENT");
                            identity = false;
                        }
                        else
                        {
                            o.Append(k.Text);
                        }
                        break;

                    case Kind.Variable:
                        // changes() counts only the rows changed by the last INSERT, UPDATE or
                        // DELETE, while @@ROWCOUNT also counts the rows a SELECT returned.
                        o.Append(string.Equals(k.Text, "@@ROWCOUNT", StringComparison.OrdinalIgnoreCase) ? "changes()" : k.Text);
                        break;

                    case Kind.Punct:
                        if (k.Text == "(")
                        {
                            depth++;
                            limits.Remove(depth);
                            o.Append('(');
                        }
                        else if (k.Text == ")")
                        {
                            string limit;
                            if (limits.TryGetValue(depth, out limit))
                            {
                                o.Append(" LIMIT ").Append(limit).Append(' ');
                                limits.Remove(depth);
                            }
                            depth--;
                            o.Append(')');
                        }
                        else if (k.Text == ";" && depth == 0)
                        {
                            EndStatement(o, limits);
                            statement = null;
                            o.Append(';');
                        }
                        else if (k.Text == "+" && ((prev >= 0 && t[prev].Kind == Kind.String) || n.Kind == Kind.String))
                        {
                            // A + between two columns or parameters, with no string literal beside
                            // it, stays a +. SQLite takes that as numeric addition, where SQL
                            // Server joins the strings.
                            o.Append("||");
                        }
                        else
                        {
                            if (k.Text == ",")
                            {
                                identity = false;
                            }
                            o.Append(k.Text);
                        }
                        break;

                    default:
                        o.Append(k.Text);
                        break;
                }
                prev = i;
            }
            EndStatement(o, limits);
            return o.ToString();
        }

        /// <summary>The LIMIT of a SELECT TOP at depth 0 goes at the end of its statement.</summary>
        private static void EndStatement(StringBuilder o, Dictionary<int, string> limits)
        {
            string limit;
            if (limits.TryGetValue(0, out limit))
            {
                int end = o.Length;
                while (end > 0 && char.IsWhiteSpace(o[end - 1])) end--;
                o.Insert(end, " LIMIT " + limit);
                limits.Remove(0);
            }
        }

        /// <summary>Skips "(...)" after a type name, if there is one; returns the last index used.</summary>
        private static int SkipParens(List<Token> t, int i, Token n, int next)
        {
            return n.IsPunct("(") ? Matching(t, next) : i;
        }

        private static int Next(List<Token> t, int i)
        {
            int j = i + 1;
            while (j < t.Count && !t[j].Significant) j++;
            return j;
        }

        private static int Matching(List<Token> t, int open)
        {
            int d = 0;
            for (int j = open; j < t.Count; j++)
            {
                if (t[j].IsPunct("(")) d++;
                else if (t[j].IsPunct(")") && --d == 0) return j;
            }
            throw new ArgumentException("Unbalanced parentheses in SQL.");
        }

        private static string Join(List<Token> t, int from, int to)
        {
            StringBuilder b = new StringBuilder();
            for (int j = from; j < to; j++) b.Append(t[j].Text);
            return b.ToString();
        }

        private static List<Token> Tokenize(string s)
        {
            List<Token> list = new List<Token>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                    list.Add(new Token(Kind.Space, s.Substring(start, i - start)));
                }
                else if (c == '-' && i + 1 < s.Length && s[i + 1] == '-')
                {
                    while (i < s.Length && s[i] != '\n') i++;
                    list.Add(new Token(Kind.Comment, s.Substring(start, i - start)));
                }
                else if (c == '/' && i + 1 < s.Length && s[i + 1] == '*')
                {
                    int end = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? s.Length : end + 2;
                    list.Add(new Token(Kind.Comment, s.Substring(start, i - start)));
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\''))
                {
                    // N'..' becomes '..': SQLite text is Unicode anyway.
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
                    list.Add(new Token(Kind.String, s.Substring(start, i - start)));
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
                    list.Add(new Token(Kind.QuotedName, s.Substring(start, i - start)));
                }
                else if (c == '@')
                {
                    i++;
                    while (i < s.Length && (s[i] == '@' || IsWordChar(s[i]))) i++;
                    list.Add(new Token(Kind.Variable, s.Substring(start, i - start)));
                }
                else if (char.IsDigit(c))
                {
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    list.Add(new Token(Kind.Number, s.Substring(start, i - start)));
                }
                else if (IsWordChar(c))
                {
                    while (i < s.Length && IsWordChar(s[i])) i++;
                    list.Add(new Token(Kind.Word, s.Substring(start, i - start)));
                }
                else
                {
                    i++;
                    if (i < s.Length && ((c == '<' && (s[i] == '>' || s[i] == '=')) || ((c == '>' || c == '!') && s[i] == '=') || (c == '|' && s[i] == '|')))
                    {
                        i++;
                    }
                    list.Add(new Token(Kind.Punct, s.Substring(start, i - start)));
                }
            }
            return list;
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$';
        }
    }
}
