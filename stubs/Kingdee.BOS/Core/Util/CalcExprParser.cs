// Stand-in for the Kingdee BOS platform: the parser of calculation formulas.
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.Core.Util
{
    public static class CalcExprParser
    {
        /// <summary>the names that a formula reads (its identifiers that are not function calls), each once</summary>
        public static List<string> GetExprVariables(string expr)
        {
            List<SqlTranslator.Token> tokens = SqlTranslator.Tokenize(expr ?? "").Where(t => t.IsSignificant).ToList();
            return tokens.Where((t, i) => t.Kind == SqlTranslator.TokenKind.Word && char.IsLetter(t.Text[0])
                    && (i + 1 == tokens.Count || tokens[i + 1].Text != "("))
                .Select(t => t.Text).Distinct().ToList();
        }
    }
}
