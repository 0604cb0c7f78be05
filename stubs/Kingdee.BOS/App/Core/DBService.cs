// Stand-in for the Kingdee BOS platform: the data service of the application server, run through DBUtils.
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.Core
{
    public class DBService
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
    }
}
