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
            string text = RewriteIfNotExists(RewriteStrSplit(RewriteCalls(sql)));
            List<Token> tokens = Tokenize(text);
            DropUnicodePrefixes(tokens);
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

        /// <summary>CONVERT(type, x) becomes the SQLite expression of the same value, one call at a time until none is left</summary>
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
                    if (tokens[i].Kind == TokenKind.Word && tokens[i].Is("CONVERT") && openIndex != null && tokens[openIndex.Value].Text == "(") at = i;
                }
                if (at < 0) return sql;
                int closeIndex = MatchingParen(tokens, openIndex.Value);
                List<string> args = SplitArguments(tokens, openIndex.Value, closeIndex);
                string replacement = Convert(args);
                StringBuilder builder = new StringBuilder();
                builder.Append(string.Concat(tokens.Take(at).Select(t => t.Text)));
                builder.Append(replacement);
                builder.Append(string.Concat(tokens.Skip(closeIndex + 1).Select(t => t.Text)));
                sql = builder.ToString();
            }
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
                return string.Format(CultureInfo.InvariantCulture, "ROUND(CAST(({0}) AS REAL), {1})", args[1].Trim(), scale);
            }
            throw new NotSupportedException("CONVERT to this type is not translated: " + args[0]);
        }

        /// <summary>TABLE(fn_StrSplit(@p, ',', n)) is the rows of the array in @p (a JSON array, see DBUtils), in a column FID</summary>
        private static string RewriteStrSplit(string sql)
        {
            List<Token> tokens = Tokenize(sql);
            for (int i = tokens.Count - 1; i >= 0; i--)
            {
                int? open = NextSignificant(tokens, i);
                int? call = open == null ? null : NextSignificant(tokens, open.Value);
                if (tokens[i].Is("TABLE") && open != null && tokens[open.Value].Text == "(" && call != null && tokens[call.Value].Is("fn_StrSplit"))
                {
                    int close = MatchingParen(tokens, open.Value);
                    List<string> args = SplitArguments(tokens, NextSignificant(tokens, call.Value).Value, MatchingParen(tokens, NextSignificant(tokens, call.Value).Value));
                    tokens.RemoveRange(i, close - i + 1);
                    tokens.Insert(i, new Token(TokenKind.Word, "(SELECT value AS FID FROM json_each(" + args[0].Trim() + "))"));
                }
            }
            return string.Concat(tokens.Select(t => t.Text));
        }

        /// <summary>IF NOT EXISTS (q) BEGIN INSERT INTO t (c) VALUES (v) END becomes INSERT INTO t (c) SELECT v WHERE NOT EXISTS (q)</summary>
        private static string RewriteIfNotExists(string sql)
        {
            List<Token> all = Tokenize(sql);
            List<int> at = Enumerable.Range(0, all.Count).Where(i => all[i].IsSignificant).ToList();
            List<Token> tokens = at.Select(i => all[i]).ToList();
            if (tokens.Count < 4 || !tokens[0].Is("IF") || !tokens[1].Is("NOT") || !tokens[2].Is("EXISTS"))
            {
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
                    result.AddRange(RewriteStatement(tokens.GetRange(statementStart, i - statementStart)));
                    if (i < tokens.Count) result.Add(tokens[i]);
                    statementStart = i + 1;
                }
            }
            return result;
        }

        private static List<Token> RewriteStatement(List<Token> tokens)
        {
            int first = tokens.FindIndex(t => t.IsSignificant);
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
