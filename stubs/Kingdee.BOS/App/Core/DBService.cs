// Stand-in for the Kingdee BOS platform: the data service of the application server, run through DBUtils.
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core
{
    public class DBService : IDBService
    {
        public int Execute(Context ctx, string strSQL)
        {
            return DBUtils.Execute(ctx, strSQL);
        }

        public int Execute(Context ctx, string strSQL, List<SqlParam> paramList)
        {
            return DBUtils.Execute(ctx, strSQL, paramList);
        }

        public IDataReader ExecuteReader(Context ctx, string strSQL, List<SqlParam> paramList)
        {
            return DBUtils.ExecuteReader(ctx, strSQL, paramList);
        }

        public DataSet ExecuteDataSet(Context ctx, string strSQL)
        {
            return DBUtils.ExecuteDataSet(ctx, strSQL);
        }

        public void ExecuteBatch(Context ctx, List<string> sqlArray)
        {
            DBUtils.ExecuteBatch(ctx, sqlArray, sqlArray.Count);
        }

        public DynamicObjectCollection ExecuteDynamicObject(Context ctx, string sql)
        {
            return DBUtils.ExecuteDynamicObject(ctx, sql);
        }
    }
}
