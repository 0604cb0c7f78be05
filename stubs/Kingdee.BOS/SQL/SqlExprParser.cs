// Stand-in for the Kingdee BOS platform: the parser of a filter expression, which refuses what is not one expression.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.SQL.Dom.Expr;

namespace Kingdee.BOS.SQL.Dom.Expr
{
    public class SqlExpr
    {
        private readonly string _text;

        public SqlExpr(string text)
        {
            _text = text;
        }

        public string toString()
        {
            return _text;
        }
    }
}

namespace Kingdee.BOS.SQL.Parser
{
    public class SqlExprParser
    {
        private readonly string _text;

        public SqlExprParser(string text)
        {
            _text = text;
        }

        /// <summary>one expression: balanced parentheses, no statement separator, no comment; printed back token by token</summary>
        public SqlExpr expr()
        {
            List<SqlTranslator.Token> tokens = SqlTranslator.Tokenize(_text);
            int depth = 0;
            foreach (SqlTranslator.Token token in tokens)
            {
                if (token.Text == "(") depth++;
                if (token.Text == ")") depth--;
                if (depth < 0 || token.Text == ";" || token.Kind == SqlTranslator.TokenKind.Comment)
                {
                    throw new FormatException("not an expression: " + _text);
                }
            }
            if (depth != 0)
            {
                throw new FormatException("unbalanced parentheses: " + _text);
            }
            return new SqlExpr(string.Join(" ", tokens.Where(t => t.IsSignificant).Select(t => t.Text)));
        }
    }
}
