// Stand-in for the Kingdee BOS platform: turns the SQL Server forms that the plug-ins write into SQLite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.Data
{
    public static class SqlTranslator
    {
        public enum TokenKind
        {
            Space,
            Comment,
            String,
            Word,
            Number,
            Symbol
        }

        public class Token
        {
            public Token(TokenKind kind, string text)
            {
                Kind = kind;
                Text = text;
            }

            public TokenKind Kind { get; }

            public string Text { get; }

            public bool Is(string word)
            {
                return string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
            }

            public bool IsSignificant
            {
                get { return Kind != TokenKind.Space && Kind != TokenKind.Comment; }
            }
        }

        public static string Translate(string sql)
        {
            string text = RewriteIfNotExists(RewriteCalls(RewriteStrSplit(sql)));
            List<Token> tokens = Tokenize(text);
            DropUnicodePrefixes(tokens);
            RewriteFunctionNames(tokens);
            return string.Concat(RewriteSelectInto(tokens).Select(t => t.Text));
        }

        /// <summary>splits SQL into tokens; a string, a bracketed name and a comment stay whole</summary>
        public static List<Token> Tokenize(string sql)
        {
            List<Token> tokens = new List<Token>();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                int start = i;
                TokenKind kind;
                if (char.IsWhiteSpace(c))
                {
                    while (i < sql.Length && char.IsWhiteSpace(sql[i])) i++;
                    kind = TokenKind.Space;
                }
                else if (c == '-' && At(sql, i + 1, '-'))
                {
                    while (i < sql.Length && sql[i] != '\n') i++;
                    kind = TokenKind.Comment;
                }
                else if (c == '/' && At(sql, i + 1, '*'))
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    if (end < 0) throw new FormatException("unterminated comment in SQL: " + sql);
                    i = end + 2;
                    kind = TokenKind.Comment;
                }
                else if (c == '\'' || c == '"' || c == '[')
                {
                    char close = c == '[' ? ']' : c;
                    i++;
                    while (true)
                    {
                        if (i >= sql.Length) throw new FormatException("unterminated quote in SQL: " + sql);
                        if (sql[i] == close)
                        {
                            if (c != '[' && At(sql, i + 1, close)) { i += 2; continue; }
                            i++;
                            break;
                        }
                        i++;
                    }
                    // A double-quoted text is read as a name, as SQL Server reads it with
                    // QUOTED_IDENTIFIER ON; with that setting OFF, SQL Server would read it as a
                    // string.
                    kind = c == '\'' ? TokenKind.String : TokenKind.Word;
                }
                else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
                {
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$')) i++;
                    kind = TokenKind.Word;
                }
                else if (char.IsDigit(c))
                {
                    while (i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    kind = TokenKind.Number;
                }
                else
                {
                    i++;
                    kind = TokenKind.Symbol;
                }
                tokens.Add(new Token(kind, sql.Substring(start, i - start)));
            }
            return tokens;
        }

        private static bool At(string text, int index, char c)
        {
            return index < text.Length && text[index] == c;
        }

        /// <summary>N'text' is the same string in SQLite</summary>
        private static void DropUnicodePrefixes(List<Token> tokens)
        {
            for (int i = tokens.Count - 2; i >= 0; i--)
            {
                if (tokens[i].Kind == TokenKind.Word && tokens[i].Is("N") && tokens[i + 1].Kind == TokenKind.String)
                {
                    tokens.RemoveAt(i);
                }
            }
        }

        /// <summary>ISNULL(a,b) is IFNULL(a,b) (ISNULL is a keyword in SQLite); DATEDIFF's date part becomes a text for the
        /// registered DATEDIFF (SqlFunctions)</summary>
        private static void RewriteFunctionNames(List<Token> tokens)
        {
            for (int i = 0; i < tokens.Count; i++)
            {
                int? open = NextSignificant(tokens, i);
                if (tokens[i].Kind != TokenKind.Word || open == null || tokens[open.Value].Text != "(") continue;
                if (tokens[i].Is("ISNULL"))
                {
                    // IFNULL keeps the type of whichever value it returns. SQL Server's ISNULL
                    // converts the second argument to the type of the first, so a replacement
                    // longer than a text column a is cut to a's length there but not here.
                    tokens[i] = new Token(TokenKind.Word, "IFNULL");
                }
                else if (tokens[i].Is("DATEDIFF"))
                {
                    int part = NextSignificant(tokens, open.Value).Value;
                    tokens[part] = new Token(TokenKind.String, "'" + tokens[part].Text + "'");
                }
            }
        }

        /// <summary>CONVERT(type, x) and STUFF(...) become the SQLite expression of the same value, one call at a time until none is left</summary>
        private static string RewriteCalls(string sql)
        {
            while (true)
            {
                List<Token> tokens = Tokenize(sql);
                int at = -1;
                int? openIndex = null;
                for (int i = 0; i < tokens.Count && at < 0; i++)
                {
                    openIndex = NextSignificant(tokens, i);
                    if (tokens[i].Kind == TokenKind.Word && (tokens[i].Is("CONVERT") || tokens[i].Is("STUFF")) && openIndex != null && tokens[openIndex.Value].Text == "(") at = i;
                }
                if (at < 0) return sql;
                int closeIndex = MatchingParen(tokens, openIndex.Value);
                List<string> args = SplitArguments(tokens, openIndex.Value, closeIndex);
                string replacement = tokens[at].Is("STUFF") ? Stuff(args) : Convert(args);
                StringBuilder builder = new StringBuilder();
                builder.Append(string.Concat(tokens.Take(at).Select(t => t.Text)));
                builder.Append(replacement);
                builder.Append(string.Concat(tokens.Skip(closeIndex + 1).Select(t => t.Text)));
                sql = builder.ToString();
            }
        }

        /// <summary>
        /// TABLE(fn_StrSplit(@p, ',', type)) becomes the rows of the list parameter, bound as a JSON array, in a column FID
        /// (whole numbers for type 1)
        /// </summary>
        private static string RewriteStrSplit(string sql)
        {
            List<Token> tokens = Tokenize(sql);
            for (int i = tokens.Count - 1; i >= 0; i--)
            {
                int? open = NextSignificant(tokens, i);
                int? name = open == null ? null : NextSignificant(tokens, open.Value);
                int? innerOpen = name == null ? null : NextSignificant(tokens, name.Value);
                if (tokens[i].Kind != TokenKind.Word || !tokens[i].Is("TABLE") || open == null || tokens[open.Value].Text != "("
                    || name == null || !tokens[name.Value].Is("fn_StrSplit") || innerOpen == null || tokens[innerOpen.Value].Text != "(")
                {
                    continue;
                }
                List<string> args = SplitArguments(tokens, innerOpen.Value, MatchingParen(tokens, innerOpen.Value));
                string value = args.Count > 2 && args[2].Trim() == "1" ? "CAST(value AS INTEGER)" : "value";
                int close = MatchingParen(tokens, open.Value);
                tokens.RemoveRange(i, close - i + 1);
                tokens.Insert(i, new Token(TokenKind.Word, string.Format("(SELECT {0} AS FID FROM json_each({1}))", value, args[0].Trim())));
            }
            return string.Concat(tokens.Select(t => t.Text));
        }

        /// <summary>
        /// SQL Server keeps decimal arithmetic where SQLite would keep a whole number whole
        /// (CONVERT(DECIMAL(22,0),1500000)/1000/1000 is 1.5 there), so a decimal becomes a REAL rounded to its scale.
        /// </summary>
        private static string Convert(List<string> args)
        {
            if (args.Count != 2) throw new NotSupportedException("CONVERT with a style is not translated: " + string.Join(",", args));
            List<Token> type = Tokenize(args[0]).Where(t => t.IsSignificant).ToList();
            if (type.Count > 0 && (type[0].Is("DECIMAL") || type[0].Is("NUMERIC")))
            {
                int scale = 0;
                int comma = type.FindIndex(t => t.Text == ",");
                if (comma > 0)
                {
                    scale = int.Parse(type[comma + 1].Text, CultureInfo.InvariantCulture);
                }
                // The REAL is a double, so a decimal beyond about 15 significant digits loses
                // digits here, where SQL Server keeps them exact. A value too large for the
                // precision, such as CONVERT(DECIMAL(3,0), 1000), gives 1000 here, where SQL
                // Server raises an overflow error.
                return string.Format(CultureInfo.InvariantCulture, "ROUND(CAST(({0}) AS REAL), {1})", args[1].Trim(), scale);
            }
            if (type.Count > 0 && (type[0].Is("VARCHAR") || type[0].Is("NVARCHAR")))
            {
                // The length of VARCHAR(n) is dropped: SQL Server's CONVERT(VARCHAR(3), 'abcdef')
                // gives 'abc' and a VARCHAR without a length holds 30 characters there, while this
                // keeps the whole text.
                return string.Format("CAST(({0}) AS TEXT)", args[1].Trim());
            }
            throw new NotSupportedException("CONVERT to this type is not translated: " + args[0]);
        }

        /// <summary>
        /// STUFF((SELECT 'sep' + x FROM ... FOR XML PATH('')),1,n,''), SQL Server's way to join the texts x of the rows,
        /// becomes SUBSTR((SELECT group_concat('sep' || (x), '') FROM ...), 1 + n)
        /// </summary>
        private static string Stuff(List<string> args)
        {
            List<Token> select = Tokenize(args[0]).Where(t => t.IsSignificant).ToList();
            int from = select.FindIndex(t => t.Is("FROM"));
            int forXml = select.FindLastIndex(t => t.Is("FOR"));
            if (args.Count != 4 || args[1].Trim() != "1" || args[3].Trim() != "''" || select.Count < 6 || select[0].Text != "(" || !select[1].Is("SELECT")
                || select[2].Kind != TokenKind.String || select[3].Text != "+" || from < 0 || forXml < from || !select[forXml + 1].Is("XML"))
            {
                throw new NotSupportedException("STUFF is translated only as STUFF((SELECT 'sep' + x FROM ... FOR XML PATH('')),1,n,''): " + string.Join(",", args));
            }
            // SQL Server's FOR XML PATH('') escapes characters such as & and < in the joined text
            // (& becomes &amp;), while group_concat keeps them as they are. An ORDER BY before FOR
            // XML orders the joined texts there; here it lands after the aggregate and orders only
            // the one result row.
            return string.Format("SUBSTR((SELECT group_concat({0} || ({1}), '') {2}), 1 + {3})", select[2].Text,
                string.Join(" ", select.Skip(4).Take(from - 4).Select(t => t.Text)), string.Join(" ", select.Skip(from).Take(forXml - from).Select(t => t.Text)), args[2].Trim());
        }

        /// <summary>IF NOT EXISTS (q) BEGIN INSERT INTO t (c) VALUES (v) END becomes INSERT INTO t (c) SELECT v WHERE NOT EXISTS (q)</summary>
        private static string RewriteIfNotExists(string sql)
        {
            List<Token> all = Tokenize(sql);
            List<int> at = Enumerable.Range(0, all.Count).Where(i => all[i].IsSignificant).ToList();
            List<Token> tokens = at.Select(i => all[i]).ToList();
            if (tokens.Count < 4 || !tokens[0].Is("IF") || !tokens[1].Is("NOT") || !tokens[2].Is("EXISTS"))
            {
                // Only text that begins with IF NOT EXISTS is rewritten. An IF further into a
                // longer batch, which SQL Server runs, goes to SQLite as written.
                return sql;
            }
            int close = MatchingParen(tokens, 3);
            int values = tokens.FindIndex(close, t => t.Is("VALUES"));
            if (!tokens[close + 1].Is("BEGIN") || !tokens[close + 2].Is("INSERT") || values < 0 || !tokens[tokens.Count - 1].Is("END"))
            {
                throw new NotSupportedException("only IF NOT EXISTS (...) BEGIN INSERT ... VALUES (...) END is translated: " + sql);
            }
            // the text from one significant token up to another, as written
            Func<int, int, string> text = (from, to) => string.Concat(all.Skip(at[from]).Take(at[to] - at[from]).Select(t => t.Text));
            int valuesClose = MatchingParen(tokens, values + 1);
            return text(close + 2, values) + " SELECT " + text(values + 2, valuesClose) + " WHERE NOT EXISTS " + text(3, close + 1);
        }

        private static int? NextSignificant(List<Token> tokens, int index)
        {
            for (int i = index + 1; i < tokens.Count; i++)
            {
                if (tokens[i].IsSignificant) return i;
            }
            return null;
        }

        private static int MatchingParen(List<Token> tokens, int open)
        {
            int depth = 0;
            for (int i = open; i < tokens.Count; i++)
            {
                if (tokens[i].Text == "(") depth++;
                else if (tokens[i].Text == ")" && --depth == 0) return i;
            }
            throw new FormatException("unbalanced parentheses in SQL");
        }

        private static List<string> SplitArguments(List<Token> tokens, int open, int close)
        {
            List<string> args = new List<string>();
            StringBuilder current = new StringBuilder();
            int depth = 0;
            for (int i = open + 1; i < close; i++)
            {
                Token token = tokens[i];
                if (token.Text == "(") depth++;
                if (token.Text == ")") depth--;
                if (depth == 0 && token.Text == ",")
                {
                    args.Add(current.ToString());
                    current.Clear();
                    continue;
                }
                current.Append(token.Text);
            }
            args.Add(current.ToString());
            return args;
        }

        /// <summary>SELECT ... INTO t FROM ... becomes CREATE TABLE t AS SELECT ... FROM ..., statement by statement</summary>
        private static List<Token> RewriteSelectInto(List<Token> tokens)
        {
            List<Token> result = new List<Token>();
            int statementStart = 0;
            for (int i = 0; i <= tokens.Count; i++)
            {
                if (i == tokens.Count || tokens[i].Text == ";")
                {
                    result.AddRange(RewriteStatement(RewriteTop(tokens.GetRange(statementStart, i - statementStart))));
                    if (i < tokens.Count) result.Add(tokens[i]);
                    statementStart = i + 1;
                }
            }
            return result;
        }

        /// <summary>SELECT TOP n ... becomes SELECT ... LIMIT n</summary>
        private static List<Token> RewriteTop(List<Token> tokens)
        {
            int first = tokens.FindIndex(t => t.IsSignificant);
            if (first < 0 || !tokens[first].Is("SELECT")) return tokens;
            int top = NextSignificant(tokens, first) ?? -1;
            int count = top < 0 ? -1 : NextSignificant(tokens, top) ?? -1;
            if (count < 0 || !tokens[top].Is("TOP") || tokens[count].Kind != TokenKind.Number) return tokens;
            int last = tokens.FindLastIndex(t => t.IsSignificant);
            List<Token> rewritten = new List<Token>(tokens);
            // Only a literal count is moved. SQL Server also takes TOP (n) with a parenthesized
            // expression, which stays as written here and reaches SQLite unchanged.
            rewritten.Insert(last + 1, new Token(TokenKind.Word, " LIMIT " + tokens[count].Text));
            rewritten.RemoveRange(top, count - top + 1);
            return rewritten;
        }

        /// <summary>
        /// UPDATE t SET (a, b) = (SELECT x, y FROM ... WHERE ...) changes, as KSQL has it, only the rows that the select
        /// finds: the statement gets WHERE EXISTS (SELECT 1 FROM ... WHERE ...)
        /// </summary>
        private static List<Token> RewriteUpdateFromSelect(List<Token> tokens, int first)
        {
            int set = tokens.FindIndex(first, t => t.Kind == TokenKind.Word && t.Is("SET"));
            int? open = set < 0 ? null : NextSignificant(tokens, set);
            if (open == null || tokens[open.Value].Text != "(") return tokens;
            int close = MatchingParen(tokens, open.Value);
            int? equals = NextSignificant(tokens, close);
            int? selectOpen = equals == null || tokens[equals.Value].Text != "=" ? null : NextSignificant(tokens, equals.Value);
            if (selectOpen == null || tokens[selectOpen.Value].Text != "(") return tokens;
            int selectClose = MatchingParen(tokens, selectOpen.Value);
            int depth = 0;
            int from = -1;
            for (int i = selectOpen.Value + 1; i < selectClose && from < 0; i++)
            {
                if (tokens[i].Text == "(") depth++;
                else if (tokens[i].Text == ")") depth--;
                else if (depth == 0 && tokens[i].Kind == TokenKind.Word && tokens[i].Is("FROM")) from = i;
            }
            if (from < 0) return tokens;
            string exists = "EXISTS (SELECT 1 " + string.Concat(tokens.Skip(from).Take(selectClose - from).Select(t => t.Text)) + ")";
            bool hasWhere = tokens.Skip(selectClose + 1).Any(t => t.Kind == TokenKind.Word && t.Is("WHERE"));
            List<Token> rewritten = new List<Token>(tokens);
            rewritten.Add(new Token(TokenKind.Word, (hasWhere ? " AND " : " WHERE ") + exists));
            return rewritten;
        }

        private static List<Token> RewriteStatement(List<Token> tokens)
        {
            int first = tokens.FindIndex(t => t.IsSignificant);
            if (first >= 0 && tokens[first].Is("INSERT") && !tokens[NextSignificant(tokens, first).Value].Is("INTO"))
            {
                tokens = new List<Token>(tokens);
                // SQL Server lets INTO be left out of an INSERT; SQLite needs it.
                tokens.Insert(first + 1, new Token(TokenKind.Word, " INTO"));
                return tokens;
            }
            if (first >= 0 && tokens[first].Is("UPDATE"))
            {
                return RewriteUpdateFromSelect(tokens, first);
            }
            if (first < 0 || !(tokens[first].Is("SELECT") || tokens[first].Is("WITH"))) return tokens;
            int depth = 0;
            for (int i = first; i < tokens.Count; i++)
            {
                if (tokens[i].Text == "(") depth++;
                else if (tokens[i].Text == ")") depth--;
                else if (depth == 0 && tokens[i].Kind == TokenKind.Word && tokens[i].Is("INTO"))
                {
                    int name = NextSignificant(tokens, i).Value;
                    List<Token> rewritten = new List<Token>(tokens.Take(first));
                    // CREATE TABLE ... AS gives each column only an affinity taken from its
                    // expression, with no key, NOT NULL or identity. SELECT ... INTO in SQL Server
                    // copies each column's data type, nullability and identity property.
                    rewritten.Add(new Token(TokenKind.Word, "CREATE TABLE " + tokens[name].Text + " AS "));
                    rewritten.AddRange(tokens.Skip(first).Take(i - first));
                    rewritten.AddRange(tokens.Skip(name + 1));
                    return rewritten;
                }
            }
            return tokens;
        }
    }
}
