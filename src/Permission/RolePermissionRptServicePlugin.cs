/*
 * Builds the role permission detail report by creating a database view, named after the table name
 * passed in, that joins function permission grants and their entries with permission items, roles,
 * object types, subsystems and top classes, taking names in the user's locale. Header filters, an
 * optional forbid-status filter and the role scope go into the view's SQL, and a ROW_NUMBER column
 * numbers its rows. After the view exists the base builder runs. GetIdentityFieldIndexSQL supplies
 * no index SQL, and GetReportData turns on UseMaxdop before the base read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System.Data;


namespace Kingdee.BOS.App.ServicePlugIn.Permission
{
    /// <summary>
    /// 角色权限明细报表查询-服务插件
    /// </summary>
    public class RolePermissionRptServicePlugin : SysReportBaseService
    {
        /// <summary>
        /// 功能描述：初始化报表临时表SQL
        /// 注意：这里不支持参数，如果SQL有参数，请使用公共的表结构存储SQL，然后在GetQueryData函数中通过传入的filter.FilterParameter.CustomParams参数拼接SQL
        /// </summary>
        /// <param name="filter">传入的过滤参数</param>
        /// <param name="tableName">临时表名</param>
        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            // Marks the report's temp table type as physical; the tableName given here is used
            // below as the name of a created view.
            base.ReportProperty.TempTableType = BOSEnums.Enu_TempTableType.Physical;

            // 将表头的 FPerState 转为 FPermissionStatusNumber
            List<string> sourceFieldName = new List<string>() { "FPerState" };
            List<string> matchFieldName = new List<string>() { "FPermissionStatusNumber" };
            // Rewrites the header's FPerState condition to target FPermissionStatusNumber as a
            // string field; the result becomes the outer where ({2}), which filters the distinct
            // rows of subquery t1.
            StringBuilder filterString = CommonPermissionRptService.GetFilterStringBuilder(filter, sourceFieldName, matchFieldName, new List<CommonPermissionRptService.FieldType>()
            {
                CommonPermissionRptService.FieldType.strField
            });
            string forbidStatus = string.Empty;
            // FForbidStatus is read only when a custom filter exists and has that property; a null
            // value leaves the string empty, which later means no forbid-status condition.
            if (filter.FilterParameter.CustomFilter != null && filter.FilterParameter.CustomFilter.DynamicObjectType.Properties.ContainsKey("FForbidStatus"))
            {
                object customFilter_Ret;
                forbidStatus = (customFilter_Ret = filter.FilterParameter.CustomFilter["FForbidStatus"]) == null ? string.Empty : customFilter_Ret.ToString();
            }
            string trueCaption = ResManager.LoadKDString("是", "002006000008988", SubSystemType.SYS);
            string falseCaption = ResManager.LoadKDString("否", "002006000008989", SubSystemType.SYS);
            string haveProCaption = ResManager.LoadKDString("有权", "002006030027826", SubSystemType.SYS);
            string forbidProCaption = ResManager.LoadKDString("禁止", "002006030027824", SubSystemType.SYS);
            string forbidNoProCaption = ResManager.LoadKDString("无权", "002006030027825", SubSystemType.SYS);
            string sProc_PrefixCaption = Context.DatabaseType == DatabaseType.Oracle ? "/*dialect*/ " : "";
            // Placeholders: {0} row-number column, {1} view name, {2} outer header filter, {3}
            // locale ID for every multilingual left join, {4} inner role-scope and forbid-status
            // condition. Status '0' shows the "have" caption, '2' the "forbid" caption, anything
            // else the "none" caption; role status 'B' shows yes, else no. Object types with
            // fdevtype 2 are excluded.
            string sqlTpl = sProc_PrefixCaption
                + @"Create View  {1} as select t2.*,{0} from 
(select distinct FRoleNumber,FRoleName,FRoleID
,FTOPCLASSID, FTopClassName,FSubSystemNumber,FSubSystemName,FObjectTypeID,FObjectTypeName
,FPermissionItemNumber,FPermissionItemName,FPermissionItemIndex,FPermissionStatusNumber,FPermissionStatusName,FForbidStatusName
from (
select r1.FNumber FRoleNumber,r2.FName FRoleName,r1.FRoleID 
,t1.FTOPCLASSID, t2.FName FTopClassName
,s1.FNUMBER FSubSystemNumber,s2.FName FSubSystemName
,o1.FID FObjectTypeID, o2.FName FObjectTypeName
,p3.FNumber FPermissionItemNumber, p4.FName FPermissionItemName,p3.FSEQ FPermissionItemIndex
,p2.FPERMISSIONSTATUS FPermissionStatusNumber,
(CASE p2.FPERMISSIONSTATUS WHEN '0' THEN '" + haveProCaption + @"' WHEN '2' THEN '" + forbidProCaption + @"' ELSE '" + forbidNoProCaption + @"' END) FPermissionStatusName
,(CASE r1.FFORBIDSTATUS WHEN 'B' THEN '" + trueCaption + @"' ELSE '" + falseCaption + @"' END) FForbidStatusName
from t_sec_FuncPermission p1 --授权
inner join t_sec_funcPermissionEntry p2 on p1.FItemID= p2.FItemID --授权明细
inner join T_SEC_PERMISSIONITEM p3 on p2.FPermissionItemID=p3.FItemID --权限项
left join T_SEC_PERMISSIONITEM_l p4  on p3.FItemID=p4.FItemID  and p4.FLOCALEID={3} --权限项多语言

inner join t_sec_role r1 on p1.FRoleID = r1.FRoleID --角色
left join t_sec_role_l r2 on r2.FRoleID=r1.FRoleID and r2.FLOCALEID={3} --角色多语言 

inner join t_meta_objectType o1 on p1.FObjectTypeID=o1.FID and fdevtype!=2
left join v_meta_objectType_l o2 on p1.FObjectTypeId= o2.FID and o2.FLOCALEID={3} --业务对象多语言
inner join t_meta_subsystem s1 on o1.FSUBSYSID = s1.FID --子系统
left join t_meta_subsystem_l s2 on s1.FID = s2.FID and s2.FLOCALEID={3} --子系统多语言
inner join T_META_TOPCLASS t1 on t1.FTOPCLASSID= s1.FTOPCLASSID --子系统分组（业务领域）
left join T_META_TOPCLASS_L t2 on t2.FTOPCLASSID= t1.FTOPCLASSID and t2.FLOCALEID={3} --子系统多语言

--inner join T_META_FORMENUMITEM e1 on e1.FValue=p2.FPERMISSIONSTATUS and e1.fid='a1d6b10c-87d4-4fb0-97f8-3fa983f50c44' --枚举值表 是否有权的枚举
--inner join T_META_FORMENUMITEM_l e2 on e2.fenumid=e1.fenumid and e2.FLOCALEID={3} --枚举多语言
    {4}
) t1
{2}
) t2";
            string strSortOrd = "";
            // The caller's sort string is used only if it is non-empty and passes
            // IsValidSortString; otherwise rows are ordered by role, top class, subsystem, object
            // type and item index.
            if (filter.FilterParameter.SortString.Length > 0 && IsValidSortString(filter.FilterParameter.SortString))
            {
                strSortOrd = "order by " + filter.FilterParameter.SortString;
            }
            else
            {
                strSortOrd = "order by FRoleName,FTopClassName,FSubSystemName,FObjectTypeName,FPermissionItemIndex";
            }

            // For the default order this gives "ROW_NUMBER() OVER(order by
            // FRoleName,...,FPermissionItemIndex) FIDENTITYID", which is placed in the view as
            // placeholder {0}.
            KSQL_SEQ = string.Format("ROW_NUMBER() OVER({0}) FIDENTITYID", strSortOrd);
            var orgScopeSql = CommonPermissionRptService.GetRoleScopeForPermission(this.Context, "r1");
            // "A,B" selects both statuses, so no condition is added. For "B", " r1.FFORBIDSTATUS
            // ='B' " is joined to the role scope with AND, or stands alone when the scope is
            // empty; single quotes are doubled.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(forbidStatus) && !StringUtils.EqualsIgnoreCase(forbidStatus, "A,B"))
            {
                string strHelperWhere = string.Format(" r1.FFORBIDSTATUS ='{0}' ", forbidStatus.Replace("'", "''"));
                if (orgScopeSql.Length > 0)
                    orgScopeSql = orgScopeSql + " AND " + strHelperWhere + " ";
                else
                    orgScopeSql = orgScopeSql + " " + strHelperWhere + " ";
            }

            // Each where clause is added only when its condition text is non-empty.
            sqlTpl = string.Format(sqlTpl, this.KSQL_SEQ,
                tableName,
                filterString.Length > 0 ? " where " + filterString.ToString() : "",
                Context.UserLocale.LCID,
                orgScopeSql.Length > 0 ? " where " + orgScopeSql : ""
                );
            // Creates the view with a timeout argument of 300 before the base builder runs, so the
            // view exists when the base builder is called.
            Kingdee.BOS.App.Data.DBUtils.ExecuteWithTime(this.Context, sqlTpl, null, 300);
            base.BuilderReportSqlAndTempTable(filter, tableName);
        }

        /// <summary>
        /// 校验排序字符串只包含报表视图中的字段及 ASC/DESC
        /// </summary>
        /// <param name="sortString"></param>
        /// <returns></returns>
        private static bool IsValidSortString(string sortString)
        {
            // The allowed names match the view's t2 columns, compared case-insensitively;
            // FIDENTITYID is not among them.
            HashSet<string> columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "FRoleNumber", "FRoleName", "FRoleID", "FTOPCLASSID", "FTopClassName", "FSubSystemNumber", "FSubSystemName",
                "FObjectTypeID", "FObjectTypeName", "FPermissionItemNumber", "FPermissionItemName", "FPermissionItemIndex",
                "FPermissionStatusNumber", "FPermissionStatusName", "FForbidStatusName"
            };
            foreach (string part in sortString.Split(','))
            {
                // Each comma-separated part must be a column alone or a column plus ASC/DESC.
                // "FRoleName desc, FObjectTypeName" passes; "FRoleName desc nulls" (three tokens)
                // or an empty part from a trailing comma fails.
                string[] tokens = part.Trim().Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length == 0 || tokens.Length > 2 || !columns.Contains(tokens[0]))
                {
                    return false;
                }
                if (tokens.Length == 2 && !StringUtils.EqualsIgnoreCase(tokens[1], "ASC") && !StringUtils.EqualsIgnoreCase(tokens[1], "DESC"))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 功能描述：报表返回字段带了自动排序（identity）时，请重写此函数，防止应用服务器重启后，自动排序重头开始计算
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        protected override string GetIdentityFieldIndexSQL(string tableName)
        {
            // Returns no index SQL; row numbering comes from the view's ROW_NUMBER column.
            return "";
        }

        /// <summary>
        /// 从数据库获取报表数据
        /// </summary>
        /// <param name="tablename"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        protected override DataTable GetReportData(string tablename, IRptParams filter)
        {
            // Sets UseMaxdop on the filter so the base read runs with it enabled.
            filter.UseMaxdop = true;
            return base.GetReportData(tablename, filter);
        }
    }
}
