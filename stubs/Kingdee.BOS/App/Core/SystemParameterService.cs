// Stand-in for the Kingdee BOS platform: the system parameter service, reading the bill global parameters through
// the form description BOS_BillGlobalParam, and deleting an organization's parameters.
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core
{
    public class SystemParameterService : ISystemParameterService
    {
        /// <summary>the global parameters of these bill forms, a row a form that has them</summary>
        public DynamicObject[] LoadBillGlobalParameterWithCache(Context ctx, string[] formIds)
        {
            DynamicObjectType type = new MetaDataService().Load(ctx, "BOS_BillGlobalParam").BusinessInfo.GetDynamicObjectType();
            List<SqlParam> parameters = formIds.Select((id, i) => new SqlParam("@form" + i, DbType.String, id)).ToList();
            return FormTables.Read(ctx, type, "FBILLFORMID IN (" + string.Join(",", parameters.Select(p => p.Name)) + ")", parameters).ToArray();
        }

        /// <summary>deletes every parameter row of an organization (T_BAS_SYSPARAMETER)</summary>
        public void DeleteParametersByOrg(Context ctx, long orgId)
        {
            DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FORGID = @orgId", new List<SqlParam> { new SqlParam("@orgId", DbType.Int64, orgId) });
        }
    }
}
