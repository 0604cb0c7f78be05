/*
 * Produces a user permission report as a database view rather than a filled table. The build step
 * marks the temp object as a view, runs a CREATE VIEW statement from CreateTemplabeTableSql, then
 * calls the base report service with the same table name. The inner query links roles to their
 * function permission entries, object types, subsystems and the users holding each role through
 * user-org assignments, with names taken in locale 2052. Custom filter fields become AND
 * conditions inside that inner query, while the report's filter string and a ROW_NUMBER column
 * apply to the outer select over its aliased columns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.ServicePlugIn.Permission;
using Kingdee.BOS.Collections.Generic;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Basic;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.ParameterModel;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.ServicePlugIn.Permission
{
    [Description("用户权限报表服务插件")]
    public class UserPermissionDataRptServicePlugin : SysReportBaseService
    {
        #region 过滤条件

        /// <summary>
        /// Property keys of the custom filter object; each is read only when the filter's type
        /// declares it, so an absent field adds no condition.
        /// </summary>
        private const string FUSER = "FUSER_Id";
        private const string FOBJECTTYPE = "FOBJECTTYPE_Id";
        private const string FROLE = "FROLE_Id";
        private const string FITEM = "FITEM_Id";

        #endregion

        /// <summary>
        /// 创建临时表
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="tableName"></param>
        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            // Matches the CREATE VIEW statement executed next; the view exists before the base
            // call receives tableName.
            ReportProperty.TempTableType = BOSEnums.Enu_TempTableType.View;
            SqlObject sqlObject = CreateTemplabeTableSql(filter, tableName);
            DBUtils.Execute(this.Context, sqlObject.Sql);
            base.BuilderReportSqlAndTempTable(filter, tableName);
        }

        private SqlObject CreateTemplabeTableSql(IRptParams filter, string tableName)
        {
            // Every localized LEFT JOIN uses this locale, so a name lacking a translation in it
            // comes back null without dropping the row.
            int localeId = 2052;
            // Written into FFIELDVAILDSTATUS and FPOVAILDSTATUS when a field or post permission
            // row matched; otherwise those columns are empty strings.
            string viewCaption = "查看";

            StringBuilder queryBuilder = new StringBuilder();
            // The INNER JOINs keep only roles that have function permission entries, a matching
            // object type and subsystem, and at least one user through T_SEC_USERROLEMAP and
            // T_SEC_USERORG; the trailing WHERE 1=1 lets every later condition start with AND.
            string sqlFormat = string.Format(@"SELECT 
R.FROLEID FROLEID
,FU.FOBJECTTYPEID FOBJECTTYPEID
,FUE.FDATARULE
,U.FNAME FUERNAME
,U.FUSERID FUSERID
,U.FFORBIDSTATUS FUSERFORBIDSTATUS
,FUE.FENTRYID FENTITYID
,OGL.FNAME FORGNAME
,RL.FNAME FROLENAME
,R.FFORBIDSTATUS FROLEFORBIDSTATUS
,SUL.FNAME FSUBSYSNAME
,OBL.FNAME FOBJECTNAME
,PIL.FNAME FITMENAME
,FUE.FPERMISSIONSTATUS FITEMSTATUS
,DRL.FNAME FDRNAME
,CASE WHEN FE.FITEMID IS NULL THEN '' ELSE '{1}' END FFIELDVAILDSTATUS
,CASE WHEN PO.FOBJECTTYPEID IS NULL THEN '' ELSE '{1}' END FPOVAILDSTATUS
,CASE WHEN DRL.FNAME IS NULL THEN '0' ELSE '1' END FDATARULESETTINGED
,CASE WHEN FE.FITEMID IS NULL THEN '0' ELSE '1' END FFIELDSETTINGED
,CASE WHEN PO.FOBJECTTYPEID IS NULL THEN '0' ELSE '1' END FPOSTSETTINGED
FROM T_SEC_ROLE R
LEFT JOIN T_SEC_ROLE_L RL ON RL.FROLEID = R.FROLEID AND RL.FLOCALEID = {0}
INNER JOIN T_SEC_FUNCPERMISSION FU ON FU.FROLEID = R.FROLEID 
INNER JOIN T_SEC_FUNCPERMISSIONENTRY FUE ON FUE.FITEMID = FU.FITEMID
LEFT JOIN T_SEC_PERMISSIONITEM_L PIL ON PIL.FITEMID = FUE.FPERMISSIONITEMID AND PIL.FLOCALEID = {0}
LEFT JOIN T_SEC_DATARULE_L DRL ON DRL.FITEMID = FUE.FDATARULE AND DRL.FLOCALEID = {0}
LEFT JOIN T_SEC_FIELDPERMISSION FE ON FE.FROLEID = R.FROLEID AND FU.FOBJECTTYPEID  = FE.FOBJECTTYPEID
LEFT JOIN (
	SELECT DISTINCT PO.FROLEID,POE.FOBJECTTYPEID
		FROM T_SEC_POSTPERMISSION PO 
		LEFT JOIN T_SEC_POSTPERMISSIONENTRY POE ON POE.FPERMISSIONID = PO.FPERMISSIONID 
	--WHERE  POE.FOBJECTTYPEID = FU.FOBJECTTYPEID AND R.FROLEID = PO.FROLEID
) PO  ON  PO.FROLEID = R.FROLEID AND PO.FOBJECTTYPEID = FU.FOBJECTTYPEID
INNER JOIN T_META_OBJECTTYPE OB ON OB.FID = FU.FOBJECTTYPEID  AND OB.FDEVTYPE <>2
LEFT JOIN V_META_OBJECTTYPE_L OBL ON OBL.FID = OB.FID AND OBL.FLOCALEID = {0}
INNER JOIN T_META_SUBSYSTEM SU ON SU.FID = OB.FSUBSYSID 
LEFT JOIN T_META_SUBSYSTEM_L SUL ON SUL.FID = OB.FSUBSYSID AND SUL.FLOCALEID = {0}
INNER JOIN T_SEC_USERROLEMAP ROG ON ROG.FROLEID = R.FROLEID
INNER JOIN T_SEC_USERORG UOG ON UOG.FENTITYID = ROG.FENTITYID
INNER JOIN T_SEC_USER U ON U.FUSERID = UOG.FUSERID
LEFT JOIN T_ORG_ORGANIZATIONS_L OGL ON OGL.FORGID = UOG.FORGID AND OGL.FLOCALEID = {0}
WHERE 1=1 ", localeId, viewCaption);

            List<string> strFilters = this.BuildCustomFilterList(filter);
            string customFilter = this.JoinFilterString(strFilters);
            queryBuilder.Append(sqlFormat);
            // Custom conditions go inside the inner query because they use table aliases such as
            // U, R, FU and FUE, which the outer select cannot see.
            if (!customFilter.IsEmpty())
            {
                queryBuilder.AppendLine();
                queryBuilder.AppendFormat(" AND {0} ", customFilter);
            }

            #region 参数过滤

            // With no sort string the order becomes "
            // FUERNAME,FROLENAME,FSUBSYSNAME,FOBJECTNAME,FENTITYID"; FENTITYID is appended in
            // every case, so rows tied on the chosen columns are further ordered by it.
            string orderBy;
            if (filter.FilterParameter.SortString.Length > 0)
            {
                orderBy = filter.FilterParameter.SortString;
            }
            else
            {
                orderBy = " FUERNAME,FROLENAME,FSUBSYSNAME,FOBJECTNAME";
            }
            orderBy += ",FENTITYID";

            string newFilter = this.BuildParameterFilter(filter);
            newFilter = !newFilter.IsEmpty() ? " AND " + newFilter : string.Empty;

            #endregion

            // Kept in the inherited KSQL_SEQ field and also placed in the view, e.g. ROW_NUMBER()
            // OVER(ORDER BY  FUERNAME,FROLENAME,FSUBSYSNAME,FOBJECTNAME,FENTITYID) FIDENTITYID.
            this.KSQL_SEQ = $"ROW_NUMBER() OVER(ORDER BY {orderBy}) FIDENTITYID";

            var sql = queryBuilder.ToString();
            // The inner query is wrapped as T, so the parameter filter and the ROW_NUMBER ordering
            // refer to output names such as FUERNAME and FENTITYID rather than to table columns.
            var newSql = "CREATE VIEW  {0} AS SELECT T.*,{1} FROM \r\n(\r\n{2}\r\n) T WHERE 1=1 {3} ";
            newSql = string.Format(newSql,
                tableName, this.KSQL_SEQ, sql, newFilter);
            // All values are already formatted into the text, so the statement carries no
            // parameters.
            return new SqlObject(newSql, new List<SqlParam> { });
        }

        /// <summary>
        /// Returns an empty list when the filter or its custom filter is null. User and role ids
        /// must be non-empty, not "0" and parse as a long, so "1001" gives " U.FUSERID = 1001 "
        /// while "0" or "abc" adds nothing; object type and permission item values are quoted with
        /// single quotes doubled, so O'K becomes 'O''K'.
        /// </summary>
        private List<string> BuildCustomFilterList(IRptParams filter)
        {
            List<string> strFilters = new List<string>();
            if (filter == null || filter.FilterParameter == null || filter.FilterParameter.CustomFilter == null)
            {
                return strFilters;
            }

            DynamicObject customFilter = filter.FilterParameter.CustomFilter;

            IDataEntityPropertyCollection collection = customFilter.GetDataEntityType().Properties;
            if (collection.ContainsKey(FUSER))
            {
                var user = GetValue(customFilter, FUSER);
                long userId;
                if (!user.IsEmpty() && user != "0" && long.TryParse(user, out userId))
                {
                    strFilters.Add(string.Format(" U.FUSERID = {0} ", userId));
                }
            }

            if (collection.ContainsKey(FROLE))
            {
                var role = GetValue(customFilter, FROLE);
                long roleId;
                if (!role.IsEmpty() && role != "0" && long.TryParse(role, out roleId))
                {
                    strFilters.Add(string.Format(" R.FROLEID = {0} ", roleId));
                }
            }

            if (collection.ContainsKey(FOBJECTTYPE))
            {
                var objType = GetValue(customFilter, FOBJECTTYPE);
                if (!objType.IsEmpty())
                {
                    strFilters.Add(string.Format(" FU.FOBJECTTYPEID = '{0}' ", objType.Replace("'", "''")));
                }
            }

            if (collection.ContainsKey(FITEM))
            {
                var item = GetValue(customFilter, FITEM);
                if (!item.IsEmpty())
                {
                    strFilters.Add(string.Format(" FUE.FPERMISSIONITEMID = '{0}' ", item.Replace("'", "''")));
                }
            }

            return strFilters;
        }

        /// <summary>
        /// Returns the report's filter string, or an empty string when the filter, its parameter or
        /// the string is null.
        /// </summary>
        private string BuildParameterFilter(IRptParams filter)
        {
            if (filter != null && filter.FilterParameter != null)
            {
                return filter.FilterParameter.FilterString ?? string.Empty;
            }
            return string.Empty;
        }

        protected override string GetIdentityFieldIndexSQL(string tableName)
        {
            return "";
        }

        /// <summary>
        /// An empty list gives an empty string, which the caller takes as no custom condition;
        /// otherwise the conditions are joined with AND.
        /// </summary>
        private string JoinFilterString(List<string> strFilters)
        {
            if (strFilters.IsEmpty())
            {
                return string.Empty;
            }

            return string.Join(" AND ", strFilters);
        }

        /// <summary>
        /// A null value comes back as an empty string, which the filter builders treat the same as
        /// an unset field.
        /// </summary>
        private string GetValue(DynamicObject dyObj, string key)
        {
            var value = dyObj[key];
            if (value == null)
            {
                return string.Empty;
            }

            return value.ToString();
        }
    }
}
