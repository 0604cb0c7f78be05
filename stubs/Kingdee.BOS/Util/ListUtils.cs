// Stand-in for the Kingdee BOS platform: helpers of lists.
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

        public static string JoinEx(this IEnumerable<string> list, string separator, bool skipEmpty)
        {
            return string.Join(separator, skipEmpty ? list.Where(s => !string.IsNullOrEmpty(s)) : list);
        }
    }
}
