/*
 * Builds a report of the view and edit permission on each field for one user, across chosen
 * business objects and optionally limited to organizations. GetRptBuildSqlParameterCollection
 * parses the object, user and organization filter values into typed parameters.
 * CreateTemplateTableSqlBegin then loads each object's metadata and turns its fields into a
 * DataTable stored under "ObjectFiledData". CreateSessionTempTable creates an indexed session
 * table, and SetSessionTempTableData bulk-copies that DataTable into it. CreateTemplateTableSql
 * joins the session table with user, organization, role and field-permission tables, so the
 * DataTable must be stored before it is read and the temp table key must match the placeholder in
 * the SQL.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.ServicePlugIn.Permission.Rpt
{
    [HotUpdate]
    [Description("用户业务对象字段权限报表插件")]
    public class UserObjectFieldRptServicePlugIn : AbstractSessionTableReportService
    {
        #region 模板表sql

        /// <summary>
        /// Custom filter key for the user, and also the parameter key that
        /// ValidateBuildSqlParameter requires to be present.
        /// </summary>
        private const string FUSER = "FUSER_Id";

        /// <summary>
        /// Custom filter key for a comma-separated list of business object ids, stored as a
        /// string[] parameter.
        /// </summary>
        private const string FOBJECTTYPE = "FOBJECTTYPE_Id";

        /// <summary>
        /// Custom filter key for a comma-separated list of organization ids, stored as a long[]
        /// parameter.
        /// </summary>
        private const string FORG = "FORG_Id";

        /// <summary>
        /// Key for the session temp table; CreateSessionTempTable maps it to the created table
        /// name, and the report SQL refers to it in braces.
        /// </summary>
        private const string TM_SEC_USEROBJFIELDRPT = "TM_SEC_USEROBJFIELDRPT";

        /// <summary>
        /// Turns the raw custom filter values into typed parameters. FOBJECTTYPE is always set,
        /// possibly to an empty array, and FORG is always set to a long[]. FUSER is set only when a
        /// user value is present, which is what ValidateBuildSqlParameter checks.
        /// </summary>
        protected override RptBuildSqlParameterCollection GetRptBuildSqlParameterCollection(IRptParams filter, string tableName)
        {
            var rptBuildSqlParameterCollection = base.GetRptBuildSqlParameterCollection(filter, tableName);
            string[] objectIds = this.GetObjectIds(filter);
            rptBuildSqlParameterCollection.SetParameterValue(FOBJECTTYPE, objectIds);
            this.GetBusinessInfos(objectIds);
            string customFilterParameterValue = RptServiceUtlis.GetCustomFilterParameterValue(filter, FUSER);
          
            if (!StringUtils.IsEmpty(customFilterParameterValue))
            {
                // long.Parse throws on a value that is not a whole number, so the user value must
                // be a numeric id.
                long userId = long.Parse(customFilterParameterValue);
                rptBuildSqlParameterCollection.SetParameterValue(FUSER, userId);
            }
            string orgIdsValue = RptServiceUtlis.GetCustomFilterParameterValue(filter, FORG);
            if (!StringUtils.IsEmpty(orgIdsValue))
            {
                // Entries that do not parse, or that are zero or negative, are dropped, so
                // "101,abc,-3,202" gives {101, 202}. If every entry is dropped the array is empty,
                // and BuildCustomFilterList then adds no organization clause.
                var arr = orgIdsValue.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                var lst = new List<long>();
                long num;
                foreach(var item in arr)
                {
                    if(long.TryParse(item,out num) && num > 0)
                    {
                        lst.Add(num);
                    }
                }
             
                rptBuildSqlParameterCollection.SetParameterValue(FORG, lst.ToArray());
            }
            else
            {
                // Setting an empty array means FORG is always present as a long[] when
                // CreateTemplateTableSql reads it.
                rptBuildSqlParameterCollection.SetParameterValue(FORG, new long[] { });
            }
            return rptBuildSqlParameterCollection;
        }


        /// <summary>
        /// Refuses to build the report unless both the object and user parameters exist; since
        /// FUSER is only set for a non-empty user filter, no user means no report.
        /// </summary>
        protected override bool ValidateBuildSqlParameter(IRptParams filter, string tableName, RptBuildSqlParameterCollection rptBuildParameters)
        {
            if (!rptBuildParameters.ContainsKey(FOBJECTTYPE) || !rptBuildParameters.ContainsKey(FUSER))
            {
                return false;
            }
            return base.ValidateBuildSqlParameter(filter, tableName, rptBuildParameters);
        }

        /// <summary>
        /// Loads the metadata and expands the fields once, then keeps the resulting DataTable in
        /// the parameter collection, where SetSessionTempTableData picks it up by the same key.
        /// </summary>
        protected override void CreateTemplateTableSqlBegin(IRptParams filter, string tableName, RptBuildSqlParameterCollection rptBuildParameters)
        {
            string[] objectIds = rptBuildParameters.GetValue<string[]>(FOBJECTTYPE);
            long userId = rptBuildParameters.GetValue<long>(FUSER);
            var objbusinessInfos = this.GetBusinessInfos(objectIds);
            var objectFiledData = BuildObjectFiledData(objbusinessInfos, userId);
            rptBuildParameters["ObjectFiledData"] = objectFiledData;
        }


        /// <summary>
        /// Produces the statement that fills the report table. Subquery M lists each distinct user,
        /// organization and field row from the session table. Subquery T folds the permission
        /// entries of every role the user holds in an organization into one view flag and one edit
        /// flag per field. The outer joins add localized names for the organization, object,
        /// subsystem and top class.
        /// </summary>
        protected override SqlObject CreateTemplateTableSql(IRptParams filter, string tableName, RptBuildSqlParameterCollection rptBuildParameters)
        {

            int localeId = Context.UserLocale.LCID;

            string[] objectIds = rptBuildParameters.GetValue<string[]>(FOBJECTTYPE);
            long userId = rptBuildParameters.GetValue<long>(FUSER);
            // The object ids become an IN-list string that is formatted directly into both
            // subqueries as {2}.
            var strObjectIds = RptServiceUtlis.BuildInKeyStringFilter(objectIds);
            long[] orgIds = rptBuildParameters.GetValue<long[]>(FORG);
            // The organization clause uses the alias UOG, which both subqueries define, so the
            // same text is inserted into each as {3}.
            List<string> filterList = BuildCustomFilterList(filter, userId, objectIds, orgIds);
            string customFilter = RptServiceUtlis.JoinFilterString(filterList);
            if (!StringUtils.IsEmpty(customFilter))
            {
                // The joined clause is prefixed with AND because it follows the fixed user and
                // object conditions in each WHERE.
                customFilter = " AND " + customFilter;
            }
            // Doubled braces come out of string.Format as the literal {TM_SEC_USEROBJFIELDRPT},
            // the key under which CreateSessionTempTable returns the table name. In T, a missing
            // role entry counts as '0' through ISNULL. A group with any '2' becomes '1'; otherwise
            // any '0' gives '0', and the rest give '1'. For example, roles giving '1' and '0'
            // yield '0'. A field with no T row shows '0'.
            string strSql = @"
SELECT 
M.FNAME FUSERNAME,M.FFORBIDSTATUS,OGL.FNAME FORGNAME,M.FOBJECTTYPEID,SUB.FTOPCLASSID FTOPCLASS
,M.FOBJECTTYPEID FOBJECTID,SUB.FID FSUBSYSID,M.FFIELDNAME
,CASE WHEN T.FVIEW IS NULL THEN '0' ELSE T.FVIEW END FVIEWPERMISSIONSTATUSNAME
,CASE WHEN T.FEDIT IS NULL THEN '0' ELSE T.FEDIT END FEIDTPERMISSIONSTATUSNAME
,OG.FNUMBER FORGNUMBER
,M.FUSERID
,M.FORGID
,M.FFIELDKEY
,M.FFIELDKEYID
,'RoleName' FROLENAME
,VOL.FNAME FOBJECTNAME,SUBL.FNAME FSUBSYSNAME,TC.FNAME FTOPCLASSNAME
FROM 
(
	SELECT DISTINCT U.FUSERID,U.FNAME,U.FFORBIDSTATUS,UOG.FORGID,UOF.FOBJECTTYPEID,UOF.FFIELDKEY,UOF.FFIELDNAME,UOF.FID FFIELDKEYID
	FROM T_SEC_USER U
	INNER JOIN T_SEC_USERORG UOG ON  UOG.FUSERID = U.FUSERID
	INNER JOIN T_SEC_USERROLEMAP URM ON URM.FENTITYID = UOG.FENTITYID
	INNER JOIN {{TM_SEC_USEROBJFIELDRPT}} UOF ON UOF.FUSERID = U.FUSERID
	WHERE U.FUSERID = {1} AND UOF.FOBJECTTYPEID IN ({2}) {3}
) M 
LEFT JOIN 
(
	SELECT FUSERID, FORGID,FOBJECTTYPEID,FFIELDKEY
	,CASE  WHEN MAX(FVIEW) = '2' THEN '1'  WHEN MIN(FVIEW) = '0' THEN '0'   ELSE '1' END FVIEW
	,CASE  WHEN MAX(FEDIT) = '2' THEN '1' WHEN MIN(FEDIT) = '0' THEN '0'   ELSE '1' END FEDIT 
    FROM
        (  
            SELECT U.FUSERID,UOG.FORGID FORGID,M.FOBJECTTYPEID,M.FFIELDKEY,ISNULL(FPE.FVIEW,'0') FVIEW,ISNULL(FPE.FEDIT,'0') FEDIT
	        FROM {{TM_SEC_USEROBJFIELDRPT}} M
            inner join T_SEC_USER U  ON U.FUSERID = M.FUSERID
	        INNER JOIN T_SEC_USERORG UOG ON  UOG.FUSERID = U.FUSERID
	        INNER JOIN T_SEC_USERROLEMAP URM ON URM.FENTITYID = UOG.FENTITYID
	        LEFT JOIN T_SEC_FIELDPERMISSION FP ON FP.FROLEID = URM.FROLEID AND FP.FOBJECTTYPEID = M.FOBJECTTYPEID
	        LEFT JOIN T_SEC_FIELDPERMISSIONENTRY FPE ON FPE.FITEMID = FP.FITEMID AND FPE.FFIELDKEY  = M.FFIELDKEY 
	        WHERE U.FUSERID = {1} AND M.FOBJECTTYPEID IN ({2}) {3}
        ) TT
        GROUP BY FUSERID,FORGID ,FOBJECTTYPEID,FFIELDKEY  
) T ON T.FUSERID = M.FUSERID AND T.FORGID = M.FORGID  AND T.FOBJECTTYPEID = M.FOBJECTTYPEID AND T.FFIELDKEY = M.FFIELDKEY
INNER JOIN T_META_OBJECTTYPE MO ON MO.FID = M.FOBJECTTYPEID 
LEFT JOIN T_ORG_ORGANIZATIONS OG ON OG.FORGID = M.FORGID 
LEFT JOIN T_ORG_ORGANIZATIONS_L OGL ON OGL.FORGID = M.FORGID AND OGL.FLOCALEID = {0}
LEFT JOIN V_META_OBJECTTYPE_L VOL ON VOL.FID = M.FOBJECTTYPEID AND VOL.FLOCALEID = {0}
LEFT JOIN T_META_SUBSYSTEM SUB ON SUB.FID = MO.FSUBSYSID 
LEFT JOIN T_META_SUBSYSTEM_L SUBL ON SUBL.FID = SUB.FID AND SUBL.FLOCALEID = {0}
LEFT JOIN T_META_TOPCLASS_L TC ON TC.FTOPCLASSID = SUB.FTOPCLASSID AND TC.FLOCALEID = {0}";

            // Placeholders are {0} the locale id for the localized joins, {1} the user id, {2} the
            // object id list and {3} the extra AND clause.
            var sql = string.Format(strSql, localeId, userId, strObjectIds, customFilter);
            string sortString;

            // A sort chosen in the report takes precedence. Otherwise rows order by user, top
            // class, subsystem and object, and then by field row id, which keeps fields in the
            // order BuildObjectFiledData wrote them.
            if (filter.FilterParameter.SortString.Length > 0)
            {
                sortString = filter.FilterParameter.SortString;
            }
            else
            {     
                sortString = " FUSERNAME,FTOPCLASSNAME,FSUBSYSNAME,FOBJECTNAME,FFIELDKEYID";
            }

            var strFilter = RptServiceUtlis.GetParameterFilter(filter);
            // The same ROW_NUMBER expression is kept in KSQL_SEQ and passed to the template table
            // builder, numbering the rows as FIDENTITYID in the chosen sort order.
            var strIdentityId = KSQL_SEQ = string.Format("ROW_NUMBER() OVER(ORDER BY {0}) FIDENTITYID", sortString);           
            var executeSql = RptServiceUtlis.BuildCreateTemplabeTableSql(tableName, sql, strFilter, strIdentityId);
            return new SqlObject(executeSql, new List<Kingdee.BOS.SqlParam>());
        }

        #endregion


        #region 会话临时表数据


        /// <summary>
        /// Creates the session table from the column list in UserObjFieldRptTempTableCreateSql,
        /// with one index on FID and one on FUSERID, FOBJECTTYPEID and FFIELDKEY, the columns the
        /// report SQL joins on. The returned dictionary maps the constant key to the actual table
        /// name.
        /// </summary>
        protected override Dictionary<string, string> CreateSessionTempTable(IRptParams filter, RptBuildSqlParameterCollection rptBuildParameters)
        {
            var result = new Dictionary<string, string>();
            string sql = UserObjFieldRptTempTableCreateSql();
            string createTableName = DBUtils.CreateSessionTemplateTable(Context, TM_SEC_USEROBJFIELDRPT, sql);
            DBUtils.CreateSessionTemplateTableIndex(Context, string.Format("CREATE INDEX {0} ON {1}({2})", "IDX_TM_SEC_USEROBJFIELDRPT_FID", createTableName, "FID"));
            DBUtils.CreateSessionTemplateTableIndex(Context, string.Format("CREATE INDEX {0} ON {1}({2})", "IDX_TM_SEC_USEROBJFIELDRPT_FOBJFIELD", createTableName, "FUSERID,FOBJECTTYPEID,FFIELDKEY"));
            result[TM_SEC_USEROBJFIELDRPT] = createTableName;
            return result;
        }

        /// <summary>
        /// Points the DataTable at the session table name so the bulk copy writes into it; its
        /// column names match the temp table definition.
        /// </summary>
        protected override void SetSessionTempTableData(IRptParams filter, RptBuildSqlParameterCollection rptBuildParameters, Dictionary<string, string> sessionTempTables)
        {
            var objectFiledData = rptBuildParameters.GetValue<DataTable>("ObjectFiledData");
            objectFiledData.TableName = sessionTempTables[TM_SEC_USEROBJFIELDRPT];
            DBUtils.BulkCopy(Context, objectFiledData, false);
        }

        /// <summary>
        /// Expands each object's field list into one row per field for the given user. FID counts
        /// up from 0 across all objects, so it is unique in the table and follows entity sequence,
        /// then list tab index; fields with no entity sort as sequence 0. FFIELDNAME reads like
        /// "[Header].Date(FDate)" for entity Header, field Date and key FDate, with empty brackets
        /// when the field has no entity. Empty input gives a table with columns but no rows.
        /// </summary>
        private DataTable BuildObjectFiledData(List<BusinessInfo> objBusinessInfos, long userId)
        {
            var tableResult = new DataTable();
            tableResult.Columns.Add(new DataColumn("FID", typeof(int)));
            tableResult.Columns.Add(new DataColumn("FUSERID", typeof(long)));
            tableResult.Columns.Add(new DataColumn("FOBJECTTYPEID", typeof(string)));
            tableResult.Columns.Add(new DataColumn("FFIELDKEY", typeof(string)));
            tableResult.Columns.Add(new DataColumn("FFIELDNAME", typeof(string)));
            if (objBusinessInfos.IsEmpty())
            {
                return tableResult;
            }
            int identityId = 0;
            foreach (var item in objBusinessInfos)
            {
                string formId = item.GetForm().Id;
                List<Field> fields = item.GetFieldList();
                fields = (from c in fields
                          orderby c.Entity == null ? 0 : c.Entity.Seq, c.ListTabIndex
                          select c).ToList<Field>();
                foreach (var field in fields)
                {
                    var dataRow = tableResult.NewRow();
                    dataRow["FID"] = identityId++;
                    dataRow["FUSERID"] = userId;
                    dataRow["FOBJECTTYPEID"] = formId;
                    dataRow["FFIELDKEY"] = field.Key;
                    dataRow["FFIELDNAME"] = string.Format("[{0}].{1}({2})", field.Entity == null ? string.Empty : field.Entity.Name.ToString(), field.Name.ToString(), field.Key);
                    tableResult.Rows.Add(dataRow);
                }
            }
            return tableResult;
        }

        /// <summary>
        /// Column list for CreateSessionTemplateTable; its names and types must stay in step with
        /// the DataTable built in BuildObjectFiledData for the bulk copy to line up.
        /// </summary>
        protected string UserObjFieldRptTempTableCreateSql()
        {
            var strSql = new StringBuilder();
            strSql.AppendLine(" (");
            strSql.AppendLine("   FID                INT            NOT NULL DEFAULT 0 ,");
            strSql.AppendLine("   FUSERID            BIGINT         NOT NULL DEFAULT 0     ,");
            strSql.AppendLine("   FOBJECTTYPEID      VARCHAR(36)    NOT NULL DEFAULT ' ' ,");
            strSql.AppendLine("   FFIELDKEY          VARCHAR(200)   NOT NULL DEFAULT ' ' ,");
            strSql.AppendLine("   FFIELDNAME         NVARCHAR(500)  NULL ");
            strSql.AppendLine(" )");
            return strSql.ToString();
        }

        /// <summary>
        /// Only organizations produce a clause here, and a null filter or custom filter returns an
        /// empty list. One id gives an equality test such as " UOG.FORGID = 101 ", while several
        /// ids give an IN list.
        /// </summary>
        private List<string> BuildCustomFilterList(IRptParams filter, long userId, string[] strObjectIds, long[] orgIds)
        {
            var filterClauseList = new List<string>();
            if (filter == null || filter.FilterParameter == null || filter.FilterParameter.CustomFilter == null)
            {
                return filterClauseList;
            }

            if (!ListUtils.IsEmpty<long>(orgIds))
            {
            
                if (orgIds.Length == 1)
                {
                    filterClauseList.Add(string.Format(" UOG.FORGID = {0} ", orgIds[0]));
                }
                else
                {
                    var orgIdFilter = RptServiceUtlis.BuildInKeyNumberFilter(orgIds);
                    filterClauseList.Add(string.Format(" UOG.FORGID IN ({0}) ", orgIdFilter));
                }

            }
            return filterClauseList;
        }



        /// <summary>
        /// Loads form metadata for each object id in order and returns its BusinessInfo; an empty
        /// id array returns an empty list without calling the metadata service.
        /// </summary>
        private List<BusinessInfo> GetBusinessInfos(string[] strObjectIds)
        {
            var result = new List<BusinessInfo>();
            if (ListUtils.IsEmpty(strObjectIds))
            {
                return result;
            }
            IMetaDataService metaDataService = ServiceFactory.GetMetaDataService(Context);
            foreach (var strObjectId in strObjectIds)
            {
                var objMetadata = metaDataService.Load(Context, strObjectId, true) as FormMetadata;
                BusinessInfo objbusiness = objMetadata.BusinessInfo;
                result.Add(objbusiness);
            }
            return result;
        }

        /// <summary>
        /// Splits the object filter on commas and drops empty pieces; a missing or empty value
        /// yields an empty array.
        /// </summary>
        private string[] GetObjectIds(IRptParams filter)
        {

            string customFilterParameterValue = RptServiceUtlis.GetCustomFilterParameterValue(filter, FOBJECTTYPE);
            if (StringUtils.IsEmpty(customFilterParameterValue))
            {
                return new string[0];
            }
            return customFilterParameterValue.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
        }


        #endregion

    }



}
