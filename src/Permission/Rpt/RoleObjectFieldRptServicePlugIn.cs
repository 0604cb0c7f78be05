/*
 * Produces a role field-permission report for chosen business objects by expanding every field of
 * each object's metadata, for each chosen role, into a session table, then joining those rows to
 * stored function and field permissions. Filter values are collected into build parameters and
 * validated. The field rows are then built into a DataTable, and a session table with two indexes
 * is created and bulk-loaded from it, so the report SQL can read it through a named token. The
 * "ObjectFiledData" parameter and the session table key are the state these steps share: the
 * DataTable must be built before the bulk load, and the session table must exist before the report
 * SQL uses it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Data;
using System.Text;

using Kingdee.BOS.App.Core.Permissions;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Permission;
using Kingdee.BOS.Contracts.Report;

using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper.Metadata;
using Kingdee.BOS.Util;



namespace Kingdee.BOS.App.ServicePlugIn.Permission.Rpt
{
    /// <summary>
    /// 角色业务对象字段权限报表插件
    /// </summary>
    /// 
    [Kingdee.BOS.Util.HotUpdate]
    [Description("角色业务对象字段权限报表插件")]
    public class RoleObjectFieldRptServicePlugIn : AbstractSessionTableReportService
    {
        /// <summary>
        /// 角色
        /// </summary>
        private const string FROLE = "FROLE";

        /// <summary>
        /// 角色Id
        /// </summary>
        private const string FROLE_ID = "FROLE_Id";

        /// <summary>
        /// 业务对象B
        /// </summary>
        private const string FOBJECTTYPE = "FOBJECTTYPE_Id";

        /// <summary>
        /// This is the session table's key in the dictionary returned by CreateSessionTempTable,
        /// and the name inside the braced token that the report SQL joins on.
        /// </summary>
        private const string TM_SEC_ROLEOBJFIELDRPT = "TM_SEC_ROLEOBJFIELDRPT";

        #region SessionTable报表实现

        /// <summary>
        /// Object ids are always stored under FOBJECTTYPE, possibly as an empty array. Role ids are
        /// stored under FROLE only when the custom filter defines FROLE, so a missing role field
        /// fails validation, while a null role collection stores an empty array.
        /// </summary>
        protected override RptBuildSqlParameterCollection GetRptBuildSqlParameterCollection(IRptParams filter, string tableName)
        {
            RptBuildSqlParameterCollection rptParams = base.GetRptBuildSqlParameterCollection(filter, tableName);
            var objectIds = this.GetObjectIds(filter);
            rptParams.SetParameterValue(FOBJECTTYPE, objectIds);

            var custFilterDynObj = filter.FilterParameter.CustomFilter;
            if (custFilterDynObj.Contains(FROLE))
            {
                var roleIds = new List<long>();
                var roleCollection = custFilterDynObj[FROLE] as DynamicObjectCollection;
                if(roleCollection!=null)
                {
                    foreach (var item in roleCollection)
                    {
                        // Only entries carrying FROLE_Id contribute, and the stored value must be
                        // a boxed long for the unboxing cast.
                        if (item.Contains(FROLE_ID))
                        {
                            long roleId = (long)item[FROLE_ID];
                            roleIds.Add(roleId);
                        }
                    }
                }
                rptParams.SetParameterValue(FROLE, roleIds.ToArray());
            }

            return rptParams;
        }
        /// <summary>
        /// Both parameters must be present for the build to continue; after that, the base
        /// validation decides.
        /// </summary>
        protected override bool ValidateBuildSqlParameter(IRptParams filter, string tableName, RptBuildSqlParameterCollection rptBuildParameters)
        {
            if (!rptBuildParameters.ContainsKey(FOBJECTTYPE) || !rptBuildParameters.ContainsKey(FROLE))
            {
                return false;
            }
            return base.ValidateBuildSqlParameter(filter, tableName, rptBuildParameters);
        }

        /// <summary>
        /// Loads metadata for each object id and expands it per role into the DataTable kept under
        /// "ObjectFiledData", which SetSessionTempTableData later reads. With no objects or no
        /// roles, the table has columns but no rows.
        /// </summary>
        protected override void CreateTemplateTableSqlBegin(IRptParams filter, string tableName, RptBuildSqlParameterCollection rptBuildParameters)
        {

            var objIds = rptBuildParameters.GetValue<string[]>(FOBJECTTYPE);
            var roleIds = rptBuildParameters.GetValue<long[]>(FROLE);

            var objInfos = this.GetBusinessInfos(objIds);
            DataTable rptTable =  this.BuildRoleFiledData(objInfos, roleIds);

            rptBuildParameters["ObjectFiledData"] = rptTable;

        }

        protected override SqlObject CreateTemplateTableSql(IRptParams filter, string tableName, RptBuildSqlParameterCollection rptBuildParameters)
        {
            int LCID = base.Context.UserLocale.LCID;

            var objIds = rptBuildParameters.GetValue<string[]>(FOBJECTTYPE);
            var roleIds = rptBuildParameters.GetValue<long[]>(FROLE);

            var filters = this.BuildCustomFilterList(filter,roleIds,objIds);
            string filterStr = RptServiceUtlis.JoinFilterString(filters);
            
            // The doubled braces survive string.Format as the token {TM_SEC_ROLEOBJFIELDRPT},
            // matching the session table key. The permission columns hold codes, not names: a
            // missing entry or '0' gives '0', and anything else, such as '2', gives '1'. The WHERE
            // keeps only roles with a function or field permission record for the object, and {1}
            // adds the role and object filters.
            string sqlTemplate = @"
SELECT 
 R.FROLEID,R.FNUMBER FROLENUMBER
,RL.FNAME FROLENAME,R.FFORBIDSTATUS, SUB.FTOPCLASSID FTOPCLASS
,TRP.FOBJECTTYPEID FOBJECTID,SUB.FID FSUBSYSID,TRP.FFIELDNAME
,CASE WHEN FPE.FVIEW IS NULL THEN '0'  WHEN FPE.FVIEW = '0' THEN '0'  WHEN FPE.FVIEW = '2' THEN '1'  ELSE '1' END FVIEWPERMISSIONSTATUSNAME
,CASE WHEN FPE.FEDIT IS NULL THEN '0'  WHEN FPE.FEDIT = '0' THEN '0'  WHEN FPE.FEDIT = '2' THEN '1'  ELSE '1' END FEIDTPERMISSIONSTATUSNAME
,TRP.FFIELDKEY
,TRP.FID FFIELDKEYID
,FCP.FITEMID FFUNCITEMID
,VOL.FNAME FOBJECTNAME,SUBL.FNAME FSUBSYSNAME,TC.FNAME FTOPCLASSNAME
FROM  T_SEC_ROLE R
INNER JOIN {{TM_SEC_ROLEOBJFIELDRPT}} TRP ON TRP.FROLEID = R.FROLEID
LEFT JOIN T_SEC_FUNCPERMISSION FCP ON FCP.FROLEID = R.FROLEID AND  FCP.FOBJECTTYPEID = TRP.FOBJECTTYPEID
LEFT JOIN T_SEC_FIELDPERMISSION FP ON FP.FROLEID = R.FROLEID AND  FP.FOBJECTTYPEID = TRP.FOBJECTTYPEID
LEFT JOIN T_SEC_FIELDPERMISSIONENTRY FPE ON FPE.FITEMID = FP.FITEMID AND FPE.FFIELDKEY = TRP.FFIELDKEY
INNER JOIN T_META_OBJECTTYPE MO ON MO.FID = TRP.FOBJECTTYPEID 
LEFT JOIN T_SEC_ROLE_L RL ON RL.FROLEID = R.FROLEID AND RL.FLOCALEID = {0}
LEFT JOIN V_META_OBJECTTYPE_L VOL ON VOL.FID = TRP.FOBJECTTYPEID AND VOL.FLOCALEID = {0}
LEFT JOIN T_META_SUBSYSTEM SUB ON SUB.FID = MO.FSUBSYSID 
LEFT JOIN T_META_SUBSYSTEM_L SUBL ON SUBL.FID = SUB.FID AND SUBL.FLOCALEID =  {0}
LEFT JOIN T_META_TOPCLASS_L TC ON TC.FTOPCLASSID = SUB.FTOPCLASSID AND TC.FLOCALEID =  {0}
WHERE 1=1 AND (FCP.FITEMID IS NOT NULL OR FP.FITEMID IS NOT NULL)  AND {1} ";

            string finalSql = string.Format(sqlTemplate, LCID, filterStr);
            string sortString;
            if (filter.FilterParameter.SortString.Length > 0)
            {
                sortString = filter.FilterParameter.SortString;
            }
            else
            {
                // The default order ends with FFIELDKEYID, the session row FID, so fields keep the
                // entity and tab order in which they were inserted.
                sortString = " FROLENAME,FTOPCLASSNAME,FSUBSYSNAME,FOBJECTNAME,FFIELDKEYID";
            }
            string paraFilter = RptServiceUtlis.GetParameterFilter(filter);
            // The same ROW_NUMBER expression is kept in KSQL_SEQ and passed in for the FIDENTITYID
            // column.
            string sqlSEQ = this.KSQL_SEQ = string.Format("ROW_NUMBER() OVER(ORDER BY {0}) FIDENTITYID", sortString);
            string tempTableSql = RptServiceUtlis.BuildCreateTemplabeTableSql(tableName, finalSql, paraFilter, sqlSEQ);

            // All values are already embedded in the SQL text, so the SqlObject gets an empty
            // parameter list.
            return new SqlObject(tempTableSql, new List<SqlParam>());
        }
        /// <summary>
        /// Creates the session table from the column list below and indexes it on FID and on
        /// FROLEID, FOBJECTTYPEID, FFIELDKEY, which are the columns the report SQL joins on. The
        /// returned dictionary maps the fixed key to the name returned by
        /// CreateSessionTemplateTable.
        /// </summary>
        protected override Dictionary<string, string> CreateSessionTempTable(IRptParams filter, RptBuildSqlParameterCollection rptBuildParameters)
        {
            var tableDic = new Dictionary<string, string>();
            var sessionTableName = DBUtils.CreateSessionTemplateTable(base.Context, TM_SEC_ROLEOBJFIELDRPT, this.UserObjFieldRptTempTableCreateSql());

            var indexSql = string.Format("CREATE INDEX {0} ON {1}({2})", "IDX_TM_SEC_ROLEOBJFIELDRPT_FID", sessionTableName, "FID");
            DBUtils.CreateSessionTemplateTableIndex(base.Context, indexSql);

            indexSql = string.Format("CREATE INDEX {0} ON {1}({2})", "IDX_TM_SEC_ROLEOBJFIELDRPT_FOBJFIELD", sessionTableName, "FROLEID,FOBJECTTYPEID,FFIELDKEY");
            DBUtils.CreateSessionTemplateTableIndex(base.Context, indexSql);

            tableDic[TM_SEC_ROLEOBJFIELDRPT] = sessionTableName;
            return tableDic;
        }

        /// <summary>
        /// The DataTable is renamed to the created session table before the bulk copy, so its rows
        /// go to that table, whose columns match its own.
        /// </summary>
        protected override void SetSessionTempTableData(IRptParams filter, RptBuildSqlParameterCollection rptBuildParameters, Dictionary<string, string> sessionTempTables)
        {
            var rptData = rptBuildParameters.GetValue<DataTable>("ObjectFiledData");
            rptData.TableName = sessionTempTables[TM_SEC_ROLEOBJFIELDRPT];
            DBUtils.BulkCopy(base.Context, rptData);
        }


        /// <summary>
        /// Emits one row per role, per object and per field, numbering FID from 0 across the whole
        /// table; two roles and one object with three fields give six rows, FID 0 to 5. An empty
        /// object list returns the column-only table before any role is visited.
        /// </summary>
        private DataTable BuildRoleFiledData(List<BusinessInfo> objBusinessInfos, long[] roleIds)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add(new DataColumn("FID", typeof(int)));
            dt.Columns.Add(new DataColumn("FROLEID", typeof(long)));
            dt.Columns.Add(new DataColumn("FOBJECTTYPEID", typeof(string)));
            dt.Columns.Add(new DataColumn("FFIELDKEY", typeof(string)));
            dt.Columns.Add(new DataColumn("FFIELDNAME", typeof(string)));

            if (ListUtils.IsEmpty(objBusinessInfos))
            {
                return dt;
            }
            int id = 0;
            foreach (var roleId in roleIds)
            {

                foreach (var businessInfo in objBusinessInfos)
                {
                    var objId = businessInfo.GetForm().Id;
                    var allFields = businessInfo.GetFieldList();
                    // Fields are ordered by entity sequence, with fields that have no entity
                    // counted as 0, then by ListTabIndex.
                    allFields = allFields.OrderBy(c => (c.Entity!=null)? c.Entity.Seq:0).ThenBy(c => c.ListTabIndex).ToList();
                    foreach (var field in allFields)
                    {
                        var dRow = dt.NewRow();
                        dRow["FID"] = id++;
                        dRow["FROLEID"] = roleId;
                        dRow["FOBJECTTYPEID"] = objId;
                        dRow["FFIELDKEY"] = field.Key;
                        // The display name is "[Entity].Name(Key)", and a field without an entity
                        // gives "[].Name(Key)".
                        dRow["FFIELDNAME"] = string.Format("[{0}].{1}({2})", (field.Entity != null) ? field.Entity.Name.ToString() : string.Empty, field.Name.ToString(), field.Key);
                        dt.Rows.Add(dRow);
                    }
                }
            }
            return dt;
        }
        /// <summary>
        /// 获取用户对象字段权限报表临时表的创建SQL
        /// </summary>
        /// <returns>用户对象字段权限报表临时表的创建SQL</returns>
        protected string UserObjFieldRptTempTableCreateSql()
        {
            // The column definitions mirror the DataTable built in BuildRoleFiledData, and
            // FFIELDNAME is the only nullable column.
            StringBuilder sqlbuilder = new StringBuilder();
            sqlbuilder.AppendLine(" (");
            sqlbuilder.AppendLine("   FID                INT            NOT NULL DEFAULT 0 ,");
            sqlbuilder.AppendLine("   FROLEID            BIGINT         NOT NULL DEFAULT 0     ,");
            sqlbuilder.AppendLine("   FOBJECTTYPEID      VARCHAR(36)    NOT NULL DEFAULT ' ' ,");
            sqlbuilder.AppendLine("   FFIELDKEY          VARCHAR(200)   NOT NULL DEFAULT ' ' ,");
            sqlbuilder.AppendLine("   FFIELDNAME         NVARCHAR(500)  NULL ");
            sqlbuilder.AppendLine(" )");
            return sqlbuilder.ToString();
        }
        
        /// <summary>
        /// A single object id becomes a quoted equality with single quotes doubled, and a single
        /// role id goes in unquoted; longer arrays go through
        /// RptServiceUtlis.BuildInKeyNumberFilter into an IN list. Empty arrays add no filter, so
        /// the result may be empty.
        /// </summary>
        private List<string> BuildCustomFilterList(IRptParams filter, long[] roleIds, string[] strObjectIds)
        {
            List<string> arrFilters = new List<string>();
            if (!ListUtils.IsEmpty(strObjectIds))
            {
                if (strObjectIds.Length == 1)
                {
                    arrFilters.Add(string.Format(" TRP.FOBJECTTYPEID = '{0}' ", strObjectIds[0].Replace("'", "''")));
                }
                else
                {
                    var strIdsWithQuotation = RptServiceUtlis.BuildInKeyNumberFilter(strObjectIds);
                    arrFilters.Add(string.Format(" TRP.FOBJECTTYPEID IN ({0}) ", strIdsWithQuotation));
                }
            }
            if (!ListUtils.IsEmpty(roleIds))
            {
                if (roleIds.Length == 1)
                {
                    arrFilters.Add(string.Format(" R.FROLEID = {0} ", roleIds[0]));
                }
                else
                {
                    var strIdsWithQuotation = RptServiceUtlis.BuildInKeyNumberFilter(roleIds);
                    arrFilters.Add(string.Format(" R.FROLEID IN ({0}) ", strIdsWithQuotation));
                }
            }
            return arrFilters;
        }
        /// <summary>
        /// Loads each object's form metadata through the metadata service, one load per id, and
        /// keeps its BusinessInfo in input order. An empty id list returns an empty list without
        /// getting the service.
        /// </summary>
        private List<BusinessInfo> GetBusinessInfos(string[] strObjectIds)
        {
            List<BusinessInfo> arrObjectMetas = new List<BusinessInfo>();
            if (ListUtils.IsEmpty(strObjectIds))
            {
                return arrObjectMetas;
            }
            IMetaDataService metadataService = ServiceFactory.GetMetaDataService(base.Context);
            foreach (string strObjectId in strObjectIds)
            {
                FormMetadata formMeta = metadataService.Load(base.Context, strObjectId, true) as FormMetadata;
                var objMeta = formMeta.BusinessInfo;
                arrObjectMetas.Add(objMeta);
            }
            return arrObjectMetas;
        }
        /// <summary>
        /// The FOBJECTTYPE filter value is a comma-separated string: an empty one gives an empty
        /// array, and empty pieces are dropped, so "a,,b" yields two ids.
        /// </summary>
        private string[] GetObjectIds(IRptParams filter)
        {
            string strObjectIds = RptServiceUtlis.GetCustomFilterParameterValue(filter, FOBJECTTYPE);
            if (StringUtils.IsEmpty(strObjectIds))
            {
                return new string[0];
            }
            return strObjectIds.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
        }
        #endregion
    }
}
