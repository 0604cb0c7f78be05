// Stand-in for the Kingdee BOS platform: list helpers.
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Util
{
    public static class ListUtils
    {
        public static bool IsEmpty<T>(IEnumerable<T> list)
        {
            return list == null || !list.Any();
        }
    }
}
