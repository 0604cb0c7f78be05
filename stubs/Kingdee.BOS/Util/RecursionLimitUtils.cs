// Stand-in for the Kingdee BOS platform: a guard against recursion deeper than the configured limit.
using System;

namespace Kingdee.BOS.Util
{
    public static class RecursionLimitUtils
    {
        /// <summary>counts one level down; past the limit the recursion is an error</summary>
        public static void Run(ref int deep, int limit, string name)
        {
            deep++;
            if (deep > limit)
            {
                throw new InvalidOperationException(name + ": recursion deeper than " + limit);
            }
        }
    }
}
