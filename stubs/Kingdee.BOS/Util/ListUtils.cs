// Stand-in for the Kingdee BOS platform: list helpers.
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Util
{
    public static class ListUtils
    {
        public static bool IsEmpty<T>(this IEnumerable<T> list)
        {
            return list == null || !list.Any();
        }

        public static void AddSqlParams(List<SqlParam> target, List<SqlParam> source)
        {
            if (source != null)
            {
                target.AddRange(source);
            }
        }

        /// <summary>the items joined by the separator, empty items left out unless told to keep them</summary>
        public static string JoinEx<T>(this IEnumerable<T> items, string separator, bool skipEmpty = true)
        {
            IEnumerable<string> texts = items.Select(i => System.Convert.ToString(i));
            return string.Join(separator, skipEmpty ? texts.Where(s => !string.IsNullOrEmpty(s)) : texts);
        }
    }
}
