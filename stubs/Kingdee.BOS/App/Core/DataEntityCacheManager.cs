// Stand-in for the Kingdee BOS platform: the cache of a type's data entities; removing from it is reported on standard error.
using System;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core
{
    public class DataEntityCacheManager
    {
        private readonly Context _ctx;

        private readonly DynamicObjectType _type;

        public DataEntityCacheManager(Context ctx, DynamicObjectType type)
        {
            _ctx = ctx;
            _type = type;
        }

        public void RemoveCacheByPrimaryKey(object pk)
        {
            Console.Error.WriteLine("DataEntityCacheManager.RemoveCacheByPrimaryKey dbId={0} type={1} pk={2}", _ctx.DBId, _type.Name, pk);
        }
    }
}
