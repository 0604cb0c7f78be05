// Stand-in for the Kingdee BOS platform: the database service, which runs statements through DBUtils.
using System.Collections.Generic;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core
{
    public class DBService : IDBService
    {
        public void ExecuteBatch(Context ctx, List<string> sqlArray)
        {
            DBUtils.ExecuteBatch(ctx, sqlArray, sqlArray.Count);
        }

        public DynamicObjectCollection ExecuteDynamicObject(Context ctx, string sql)
        {
            return DBUtils.ExecuteDynamicObject(ctx, sql);
        }

        public int Execute(Context ctx, string sql, List<SqlParam> paramList)
        {
            return DBUtils.Execute(ctx, sql, paramList);
        }
    }
}
