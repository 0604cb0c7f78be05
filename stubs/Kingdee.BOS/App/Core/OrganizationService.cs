// Stand-in for the Kingdee BOS platform: the organization service: base data control policies and allocation, on their tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.Metadata.DataEntity;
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

        /// <summary>the control strategy of a base data type (T_META_BASEDATATYPE); 0 where it has none</summary>
        public int GetBaseDataType(Context ctx, string formId)
        {
            DataTable table = DBUtils.ExecuteDataSet(ctx, "SELECT FSTRATEGYTYPE FROM T_META_BASEDATATYPE WHERE FBASEDATATYPEID = @formId",
                new List<SqlParam> { new SqlParam("@formId", DbType.String, formId) }).Tables[0];
            return table.Rows.Count == 0 || table.Rows[0][0] == DBNull.Value ? 0 : Convert.ToInt32(table.Rows[0][0]);
        }

        /// <summary>
        /// the copies that the base data was allocated to (T_ORG_BASEDATAALLOCATEENTRY) in the target organizations whose
        /// control policy of the type and creating organization marks them to sync forbidding
        /// </summary>
        private const string SyncForbiddenCopies = "SELECT R.FDESTID FROM T_ORG_BASEDATAALLOCATEENTRY R"
            + " JOIN T_ORG_BDCTRLTORGENTRY CO ON CO.FTARGETORGID = R.FDESTORGID AND CO.FISFORBIDDEN = '1'"
            + " JOIN T_ORG_BDCTRLPOLICY CP ON CP.FPOLICYID = CO.FPOLICYID AND CP.FBASEDATATYPEID = @formId AND CP.FCREATEORGID = R.FSOURCEORGID"
            + " WHERE R.FFORMID = @formId AND R.FSOURCEID IN (SELECT FID FROM TABLE(fn_StrSplit(@ids,',',2)))";

        /// <summary>whether any of the base data has copies that sync forbidding; the stand-in asks the same of a synchronous run</summary>
        public bool HasNeedSyncAllocateData(Context ctx, string[] baseDataIds, string formId, bool isSynchronous = false)
        {
            return DBUtils.ExecuteDataSet(ctx, SyncForbiddenCopies, AllocationParams(formId, baseDataIds)).Tables[0].Rows.Count > 0;
        }

        /// <summary>writes the status to the status field (FForbidStatus) of the copies that sync forbidding</summary>
        public void SyncAllocateStatuses(Context ctx, object[] baseDataIds, string title, string status, string formId)
        {
            BusinessInfo info = ServiceHelper.GetService<IMetaDataService>().Load(ctx, formId).BusinessInfo;
            DynamicObjectType type = info.GetDynamicObjectType();
            List<SqlParam> parameters = AllocationParams(formId, baseDataIds.Select(Convert.ToString).ToArray());
            parameters.Add(new SqlParam("@status", DbType.String, status));
            DBUtils.Execute(ctx, string.Format("UPDATE {0} SET {1} = @status WHERE {2} IN ({3})",
                type.TableName, info.GetField("FForbidStatus").DynamicProperty.ColumnName, type.PrimaryKey.ColumnName, SyncForbiddenCopies), parameters);
        }

        /// <summary>whether the policy of the type and creating organization marks the using organization to sync forbidding</summary>
        public bool IsBaseDataControlForbidden(Context ctx, string baseDataTypeId, long createOrgId, long useOrgId)
        {
            List<SqlParam> parameters = new List<SqlParam>
            {
                new SqlParam("@typeId", DbType.String, baseDataTypeId),
                new SqlParam("@createOrgId", DbType.Int64, createOrgId),
                new SqlParam("@useOrgId", DbType.Int64, useOrgId)
            };
            return DBUtils.ExecuteDataSet(ctx, "SELECT 1 FROM T_ORG_BDCTRLPOLICY CP JOIN T_ORG_BDCTRLTORGENTRY CO ON CO.FPOLICYID = CP.FPOLICYID WHERE CP.FBASEDATATYPEID = @typeId AND CP.FCREATEORGID = @createOrgId AND CO.FTARGETORGID = @useOrgId AND CO.FISFORBIDDEN = '1'",
                parameters).Tables[0].Rows.Count > 0;
        }

        private static List<SqlParam> AllocationParams(string formId, string[] baseDataIds)
        {
            return new List<SqlParam> { new SqlParam("@formId", DbType.String, formId), new SqlParam("@ids", KDDbType.StringArray, baseDataIds) };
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
