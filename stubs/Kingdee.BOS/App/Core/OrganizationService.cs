// Stand-in for the Kingdee BOS platform: the organization service: base data control policies and allocation, on their tables.
using System;
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;

namespace Kingdee.BOS.App.Core
{
    public class OrganizationService : IOrganizationService
    {
        /// <summary>whether an asset card (T_FA_CARD) belongs to the organization as its asset organization</summary>
        public bool IsExistAssets(Context ctx, long orgId)
        {
            List<SqlParam> parameters = new List<SqlParam> { new SqlParam("@orgId", DbType.Int64, orgId) };
            return DBUtils.ExecuteDataSet(ctx, "SELECT 1 FROM T_FA_CARD WHERE FASSETORGID = @orgId", parameters).Tables[0].Rows.Count > 0;
        }

        /// <summary>the cached control policies of a creating organization and base data type; the stand-in reports the call</summary>
        public void ClearBDControlPolicyCache(Context ctx, long createOrgId, string baseDataTypeId)
        {
            Console.Error.WriteLine("OrganizationService.ClearBDControlPolicyCache createOrgId={0} baseDataTypeId={1}", createOrgId, baseDataTypeId);
        }

        /// <summary>the cached organization filters; the stand-in reports the call</summary>
        public void ClearOrgFilterCache(Context ctx)
        {
            Console.Error.WriteLine("OrganizationService.ClearOrgFilterCache");
        }
    }
}
