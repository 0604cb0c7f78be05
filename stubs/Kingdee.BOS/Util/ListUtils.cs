// Stand-in for the Kingdee BOS platform: helpers on lists.
using System.Collections;

namespace Kingdee.BOS.Util
{
    public static class ListUtils
    {
        public static bool IsEmpty(ICollection list)
        {
            return list == null || list.Count == 0;
        }
    }
}
