// Stand-in for the Kingdee BOS platform: the check of a KDS report item formula.
using System.Text.RegularExpressions;

namespace Kingdee.BOS.KDSReportEntity.Expressions
{
    /// <summary>
    /// An item formula is arithmetic (+ - * / and parentheses) of numbers and Item(...) calls, whose arguments are
    /// quoted texts or numbers, e.g. Item("1001","FAmount")*2-Item('2001').
    /// </summary>
    public static class ExpressionValidator
    {
        private static readonly Regex Token = new Regex(@"\s*(Item\b|\d+(\.\d+)?|""[^""]*""|'[^']*'|[-+*/(),])", RegexOptions.IgnoreCase);

        public static bool ValidateItemExpression(string expression)
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                return false;
            }
            System.Collections.Generic.List<string> tokens = new System.Collections.Generic.List<string>();
            int position = 0;
            while (position < expression.Length)
            {
                Match match = Token.Match(expression, position);
                if (!match.Success || match.Index != position)
                {
                    return expression.Substring(position).Trim().Length == 0 && tokens.Count > 0 && Parse(tokens);
                }
                tokens.Add(match.Groups[1].Value);
                position += match.Length;
            }
            return Parse(tokens);
        }

        private static bool Parse(System.Collections.Generic.List<string> tokens)
        {
            int index = 0;
            return Expression(tokens, ref index) && index == tokens.Count;
        }

        private static bool Expression(System.Collections.Generic.List<string> tokens, ref int index)
        {
            if (!Factor(tokens, ref index))
            {
                return false;
            }
            while (index < tokens.Count && "+-*/".Contains(tokens[index]) && tokens[index].Length == 1)
            {
                index++;
                if (!Factor(tokens, ref index))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool Factor(System.Collections.Generic.List<string> tokens, ref int index)
        {
            if (index >= tokens.Count)
            {
                return false;
            }
            string token = tokens[index++];
            if (token == "+" || token == "-")
            {
                return Factor(tokens, ref index);
            }
            if (token == "(")
            {
                return Expression(tokens, ref index) && index < tokens.Count && tokens[index++] == ")";
            }
            if (char.IsDigit(token[0]))
            {
                return true;
            }
            if (!string.Equals(token, "Item", System.StringComparison.OrdinalIgnoreCase) || index >= tokens.Count || tokens[index++] != "(")
            {
                return false;
            }
            do
            {
                if (index >= tokens.Count || !(tokens[index][0] == '"' || tokens[index][0] == '\'' || char.IsDigit(tokens[index][0])))
                {
                    return false;
                }
                index++;
            }
            while (index < tokens.Count && tokens[index++] == ",");
            return tokens[index - 1] == ")";
        }
    }
}
