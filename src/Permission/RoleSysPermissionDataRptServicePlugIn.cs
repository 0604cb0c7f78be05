/*
 * Builds a role system-permission report as a database view, named after the given table, with one
 * row per role, subsystem and permission group showing its permission status and whether the role
 * is forbidden. Group names and status captions come from enumeration items joined in the user's
 * locale. A shared helper maps the FPerState filter onto FPERMISSIONSTATUS, and the role scope
 * plus an optional forbid-status condition restrict the inner rows. A row number over the
 * requested or default sort supplies FIDENTITYID, and base processing follows once the view
 * exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Enums;

using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;

using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.ServicePlugIn.Permission
{
    /// <summary>
    /// 角色系统权限报表插件
    /// </summary>
    public class RoleSysPermissionDataRptServicePlugIn : SysReportBaseService
    {
        /// <summary>
        /// 报表构建SQL和临时表语句
        /// 说明：要求创建的报表基于SysReportBaseService，且将需创建的临时视图的名称命名为tableName，
        /// 对于报表需使用的临时表，拼接SQL的方法使用： 包含表名的（基础资料类型）, 不包含表名的（单据类型、辅助资料类型）, 含参数的（如流水号）， 表主键不为FID的（多字段主键）
        /// </summary>
        /// <param name="filter">过滤条件</param>
        /// <param name="tableName">表示创建的临时表的表名</param>
        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            this.ReportProperty.TempTableType = BOSEnums.Enu_TempTableType.CreateGlobalTempTable;
            // FPerState filter values are compared as strings against FPERMISSIONSTATUS in the
            // outer WHERE.
            List<string> filterFieldNameList = new List<string>() { "FPerState" };
            List<string> targetFieldNameList = new List<string>() { "FPERMISSIONSTATUS" };
            List<CommonPermissionRptService.FieldType> fieldTypeList = new List<CommonPermissionRptService.FieldType>() { CommonPermissionRptService.FieldType.strField };
            StringBuilder filterStringBuilder = CommonPermissionRptService.GetFilterStringBuilder(filter, filterFieldNameList, targetFieldNameList, fieldTypeList);

            // FForbidStatus is read only if the custom filter defines it; a null value yields an
            // empty string and therefore no forbid condition.
            var permFilterStateValue = string.Empty;
            if (filter.FilterParameter.CustomFilter != null && filter.FilterParameter.CustomFilter.DynamicObjectType.Properties.ContainsKey("FForbidStatus"))
            {
                var objValue = filter.FilterParameter.CustomFilter["FForbidStatus"];
                permFilterStateValue = (objValue == null) ? string.Empty : objValue.ToString();
            }

            // Roles whose FFORBIDSTATUS is 'B' show the yes label in FForbidStatusName; every
            // other status shows the no label.
            var labelYes = Kingdee.BOS.Resource.ResManager.LoadKDString("是", "002006000008988", SubSystemType.BOS, new object[] { });
            var labelNo = Kingdee.BOS.Resource.ResManager.LoadKDString("否", "002006000008989", SubSystemType.BOS, new object[] { });

            var comment = (base.Context.DatabaseType == DatabaseType.Oracle) ? "/*dialect*/ " : "";
            // The group and status enumeration joins are inner joins on fixed enumeration ids, so
            // an entry whose FGROUP or FPERMISSIONSTATUS has no matching item is dropped. The
            // caption joins are left joins and may yield NULL names. Placeholders: {0} row number,
            // {1} view name, {2} outer filter, {3} locale id, {4} inner role scope and forbid
            // condition.
            string sql = comment + @"Create View  {1} as select t2.*,{0} from 
                    (select distinct FRoleID,FRoleNumber,FRoleName
                    ,FTOPCLASSID,FTopClassName
                    ,FSUBSYSTEMID,FSubsystemName
                    ,FPermissionGroupNumber,FPermissionGroupName,FPermissionGroupSEQ 
                    ,FPERMISSIONSTATUS,FPermissionStatusName
                    ,FForbidStatusName 
                    from (
                    select 
                    r1.FRoleID,r1.FNUMBER FRoleNumber,r2.FName FRoleName
                    ,t1.FTOPCLASSID,t2.FName FTopClassName
                    ,s1.FID FSUBSYSTEMID,s2.FName FSubsystemName
                    ,e1.FValue FPermissionGroupNumber,e2.FCAPTION FPermissionGroupName,e1.FSEQ FPermissionGroupSEQ 
                    ,p2.FPERMISSIONSTATUS,e4.FCAPTION FPermissionStatusName
                    ,(CASE r1.FFORBIDSTATUS WHEN 'B' THEN '" + labelYes + @"' ELSE '" + labelNo + @"' END) FForbidStatusName
                    from 
                    t_SEC_SysPermissionInfo p1
                    inner join t_SEC_SysPermissionInfoEntry p2 on p1.FID= p2.FID 

                    inner join t_sec_role r1 on p1.FRoleID = r1.FRoleID --角色
                    left join t_sec_role_l r2 on r2.FRoleID=r1.FRoleID and r2.FLOCALEID={3} --角色多语言 

                    inner join t_meta_subsystem s1 on p1.FSUBSYSTEMID = s1.FID --子系统
                    left join t_meta_subsystem_l s2 on s1.FID = s2.FID and s2.FLOCALEID={3} --子系统多语言
                    inner join T_META_TOPCLASS t1 on t1.FTOPCLASSID= s1.FTOPCLASSID --子系统分组（业务领域）
                    left join T_META_TOPCLASS_L t2 on t2.FTOPCLASSID= t1.FTOPCLASSID and t2.FLOCALEID={3} --子系统多语言

                    inner join T_META_FORMENUMITEM e1 on e1.FValue=p2.FGROUP and e1.fid='af6f30ae-8ad4-45d5-9fa9-6da06a690e2c' --枚举值表 是否有权的枚举
                    left join T_META_FORMENUMITEM_l e2 on e2.fenumid=e1.fenumid and e2.FLOCALEID={3} --枚举多语言

                    inner join T_META_FORMENUMITEM e3 on e3.FValue=p2.FPERMISSIONSTATUS and e3.fid='a1d6b10c-87d4-4fb0-97f8-3fa983f50c44' --枚举值表 是否有权的枚举
                    left join T_META_FORMENUMITEM_l e4 on e4.fenumid=e3.fenumid and e4.FLOCALEID={3} --枚举多语言
                    {4}) t1 {2}) t2                    ";
            // Without a requested sort, rows are numbered by role, business area, subsystem and
            // the group's enumeration sequence, giving "order by
            // FRoleID,FTOPCLASSID,FSUBSYSTEMID,FPermissionGroupSEQ". No tie-breaking columns are
            // appended in either case.
            string sortSql = string.Empty;
            if (filter.FilterParameter.SortString.Length > 0)
            {
                sortSql = string.Format("order by {0}", filter.FilterParameter.SortString);
            }
            else
            {
                sortSql = string.Format("order by FRoleID,FTOPCLASSID,FSUBSYSTEMID,FPermissionGroupSEQ");
            }
            this.KSQL_SEQ = string.Format("ROW_NUMBER() OVER({0}) FIDENTITYID", sortSql);
            string filterSql = filterStringBuilder.ToString();
            string permissionRoleScope = CommonPermissionRptService.GetRoleScopeForPermission(this.Context, "r1");
            // Apart from an empty value or "A,B", the forbid value becomes an equality on
            // r1.FFORBIDSTATUS with quotes doubled, ANDed onto the role scope when one exists.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(permFilterStateValue) && !StringUtils.EqualsIgnoreCase(permFilterStateValue, "A,B"))
            {
                string addPermForbidSQL = string.Format(" r1.FFORBIDSTATUS ='{0}' ", permFilterStateValue.Replace("'", "''"));
                if (permissionRoleScope.Length > 0)
                {
                    permissionRoleScope = permissionRoleScope + string.Format(" AND {0} ", addPermForbidSQL);
                }
                else
                {
                    permissionRoleScope = permissionRoleScope + string.Format(" {0} ", addPermForbidSQL);
                }
            }

            // Each WHERE is emitted only for a non-empty condition, and the locale id fills every
            // multilingual join.
            sql = string.Format(sql, this.KSQL_SEQ, tableName
                , filterSql.Length > 0 ? (" where " + filterStringBuilder.ToString()) : ""
                , base.Context.UserLocale.LCID
                , permissionRoleScope.Length > 0 ? (" where " + permissionRoleScope) : ""
                );


            // The view is created before the base call, which receives the same table name.
            Kingdee.BOS.App.Data.DBUtils.Execute(this.Context, sql);

            base.BuilderReportSqlAndTempTable(filter, tableName);
        }

        /// <summary>
        /// 获取动态表的主键列的SQL语句
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns>主键列的SQL语句</returns>
        protected override string GetIdentityFieldIndexSQL(string tableName)
        {
            // No identity index statement is supplied.
            return "";
        }

 
    }
}
