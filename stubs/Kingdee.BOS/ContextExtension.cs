// Stand-in for the Kingdee BOS platform: the cache keys of a context.
namespace Kingdee.BOS
{
    public static class ContextExtension
    {
        /// <summary>the key of the account's area in the caches: its database id</summary>
        public static string GetAreaCacheKey(this Context ctx)
        {
            return ctx.DBId;
        }

        public static string GetDBCacheKey(this Context ctx)
        {
            return ctx.DBId;
        }
    }
}
