// Stand-in for the Kingdee BOS platform: the database service, which runs a statement through DBUtils.
using System.Collections.Generic;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.Core
{
    public class DBService
    {
        public int Execute(Context ctx, string sql, List<SqlParam> paramList)
        {
            return DBUtils.Execute(ctx, sql, paramList);
        }
    }
}
