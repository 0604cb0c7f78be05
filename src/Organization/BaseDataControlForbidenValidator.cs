/*
 * Blocks forbid and unforbid on base data when the control policy of the record's create
 * organization marks its use organization for "sync forbid". The caller must set BaseDataTypeId to
 * the form id, and CreateOrgFieldKey and UseOrgFieldKey to the property names of the org fields.
 * First, GetAllocateTable finds allocation entries whose source is one of the validated records
 * and whose destination org is flagged forbidden by a matching policy. Records that appear as
 * destinations of those entries are skipped. For every other record, IsBaseDataEnable asks the
 * organization service about its create-org and use-org pair, and a fatal error is added when the
 * answer is true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.SqlBuilder;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.App.Core.BaseService;
using Kingdee.BOS.Contracts.BaseService;
using Kingdee.BOS.Core.Metadata.BDFormOperationElement;
using System.Data;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.SqlBuilder.Sqls;

namespace Kingdee.BOS.App.ServicePlugIn.Organization
{
    [Description("基础资料策略禁用校验")]
    public class BaseDataControlForbidenValidator : AbstractValidator
    {
        /// <summary>
        /// 基础资料类型
        /// </summary>
        public string BaseDataTypeId { get; set; }

        /// <summary>
        /// 创建组织字段
        /// </summary>
        public string CreateOrgFieldKey { get; set; }

        /// <summary>
        /// 使用组织字段
        /// </summary>
        public string UseOrgFieldKey { get; set; }

        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            // The plain data entities are copied out because GetAllocateTable indexes
            // DynamicObject values.
            DynamicObject[] dataObjs = new DynamicObject[dataEntities.Length];
            for (int i = 0; i < dataEntities.Length; i++)
            {
                dataObjs[i] = dataEntities[i].DataEntity;
            }
            DataTable existtable = GetAllocateTable(this.BaseDataTypeId, dataObjs);
            Dictionary<string, bool> idDict = new Dictionary<string, bool>();
            if(existtable!=null && existtable.Rows.Count>0)
            {
                foreach (DataRow row in existtable.Rows)
                {
                    // The dictionary works as a set of destination ids, and repeated FDESTID
                    // values collapse into one key.
                    idDict[row["FDESTID"].ToString()] = true;
                }
            }
            foreach (ExtendedDataEntity extEntity in dataEntities)
            {
                // For example, if source 1001 and its allocated copy 1002 are forbidden together,
                // a returned row from 1001 to 1002 puts 1002 in the set. Record 1002 is then
                // skipped, while 1001 still goes through the policy check below.
                if (idDict.ContainsKey(extEntity["Id"].ToString()))
                {
                    continue;
                }
                DynamicObject dataObj = extEntity.DataEntity;
                bool isEnable = IsBaseDataEnable(dataObj);
                if (isEnable)
                {
                    // The type name is looked up only for records that fail, and the service is
                    // opened and closed once for each of them.
                    IBaseDataService baseService = ServiceFactory.GetService<IBaseDataService>(ctx);
                    string baseDataTypeName = baseService.GetBaseDataTypeName(this.Context, BaseDataTypeId);
                    ServiceFactory.CloseService(baseService);
                    // The use-org value has to be a DynamicObject, because its Name goes into the
                    // message.
                    var useOrg = (dataObj[UseOrgFieldKey] as DynamicObject)["Name"];
                    string error = string.Format(ResManager.LoadKDString("在【{0}】的基础资料控制策略中，组织【{1}】勾选了“同步禁用”，无法进行禁用/反禁用操作!", "002006000001818", SubSystemType.BOS), baseDataTypeName, useOrg);
                    validateContext.AddError(extEntity, new ValidationErrorInfo(extEntity["Number"].ToString(), extEntity["Id"].ToString(), extEntity.DataEntityIndex, extEntity.RowIndex,
                        extEntity["Number"].ToString(), error, extEntity["Number"].ToString(), ErrorLevel.SysFatalError));
                }
            }
        }

        private bool IsBaseDataEnable(DynamicObject baseDataObj)
        {
            bool isEnable = false;

            // A record with no create or use organization counts as not restricted and gets no
            // error.
            if (baseDataObj[CreateOrgFieldKey] == null || baseDataObj[UseOrgFieldKey] == null)
            {
                return isEnable;
            }

            // Both org properties hold referenced org objects, and their Id values are converted
            // to long for the service call.
            long createOrgId = Convert.ToInt64((baseDataObj[CreateOrgFieldKey] as DynamicObject)["Id"]);
            long useOrg = Convert.ToInt64((baseDataObj[UseOrgFieldKey] as DynamicObject)["Id"]);

            IOrganizationService orgServie = ServiceFactory.GetService<IOrganizationService>(this.Context);
            try
            {
                // The service result is returned as is, and true means forbid and unforbid are
                // blocked for this pair.
                isEnable = orgServie.IsBaseDataControlForbidden(this.Context, BaseDataTypeId, createOrgId, useOrg);
            }
            finally
            {
                ServiceFactory.CloseService(orgServie);
            }
            return isEnable;
        }
        private DataTable GetAllocateTable(string BaseDataTypeId, DynamicObject[] dataEntitys)
        {
            string entryName = "T_ORG_BASEDATAALLOCATEENTRY";
            string[] ids = new string[dataEntitys.Length];
            for (int i = 0; i < dataEntitys.Length; i++)
            {
                // A null Id becomes an empty string, so the array keeps one slot for each entity.
                ids[i] = dataEntitys[i]["Id"] == null ? "" : dataEntitys[i]["Id"].ToString();
            }
            List<SqlParam> paras = new List<SqlParam>();
            // All ids go in one string-array parameter, which fn_StrSplit in the SQL turns into a
            // table matched against FSourceId.
            paras.Add(new SqlParam("@IDS", KDDbType.StringArray, ids));
            paras.Add(new SqlParam("@FFORMID", KDDbType.AnsiString, BaseDataTypeId));
            // A row is returned only when the allocation's destination org is a target with
            // FISFORBIDDEN = '1' in a policy whose base data type equals the form id and whose
            // create org equals the allocation's source org.
            string sql = string.Format(@"SELECT FEntryId,FSourceId,FDestId, FHeadSourceId,FTABLENAME,FSOURCEORGID,FDESTORGID FROM 
                (
                select FEntryId,FSourceId,FDestId, FHeadSourceId,FTABLENAME,FSOURCEORGID,FDESTORGID from {0} T0 
                where EXISTS (SELECT 1 FROM TABLE(fn_StrSplit(@IDS,',',2)) B WHERE B.FID=T0.FSourceId) and FFORMID = @FFORMID 
                ) R JOIN T_ORG_BDCtrlTOrgEntry CO ON CO.FTARGETORGID=R.FDESTORGID AND CO.FISFORBIDDEN='1' JOIN T_ORG_BDCtrlPolicy CP 
                ON CO.FPOLICYID=CP.FPOLICYID  AND CP.FBASEDATATYPEID=@FFORMID AND CP.FCREATEORGID=R.FSOURCEORGID   
            ORDER BY R.FDestId", entryName);
            // Only the first table of the result is read.
            return DBUtils.ExecuteDataSet(this.Context, sql, paras).Tables[0];
        }
    }

}
