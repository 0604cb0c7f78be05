// Stand-in for the Kingdee BOS platform: the cache of a data center; clearing it is reported on standard error.
using System;

namespace Kingdee.BOS.Util
{
    public static class CacheUtil
    {
        public static void ClearCache(string dbId, string region)
        {
            Console.Error.WriteLine("CacheUtil.ClearCache dbId={0} region={1}", dbId, region);
        }
    }
}
