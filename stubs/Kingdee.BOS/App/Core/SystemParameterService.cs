// Stand-in for the Kingdee BOS platform: the system parameter service, on the parameters' table T_BAS_SYSPARAMETER.
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.Core
{
    public class SystemParameterService
    {
        /// <summary>deletes every parameter row of an organization</summary>
        public void DeleteParametersByOrg(Context ctx, long orgId)
        {
            DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FORGID = @orgId", new List<SqlParam> { new SqlParam("@orgId", DbType.Int64, orgId) });
        }
    }
}
