/*
 * Builds a per-user system permission report by creating a database view under the report's
 * temp-table name. The view joins permission entries through roles, user-role maps, user
 * organizations, subsystems and their top classes, with localized names in the user's locale.
 * Report filter values become an outer WHERE, the role scope becomes an inner WHERE, and a
 * ROW_NUMBER column numbers the rows in the chosen sort order. The base service continues once the
 * view exists, and data retrieval sets UseMaxdop before delegating.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Kingdee.BOS.App.ServicePlugIn.Permission
{
    public class SysPermissionDataRptServicePlugIn : SysReportBaseService
    {
        /// <summary>
        /// 生成报表语句
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="tableName">物理临时表名</param>
        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            this.ReportProperty.TempTableType = BOSEnums.Enu_TempTableType.PhysicsTable;
            IRptParams tempParam = filter;
            // These three lists run in parallel, so index i in each describes the same filter: the
            // report filter key, the SQL column, and the type used to compare it. For example,
            // FPerState is matched against FPERMISSIONSTATUS as a string.
            List<string> list = new List<string>() { "FUserId", "FPerState", "FForbidStatus" };
            List<string> list2 = new List<string>() { "FUserID", "FPERMISSIONSTATUS", "FForbidStatus" };
            List<CommonPermissionRptService.FieldType> list3 = new List<CommonPermissionRptService.FieldType>() {
            CommonPermissionRptService.FieldType.intField,
            CommonPermissionRptService.FieldType.strField,
            CommonPermissionRptService.FieldType.strField
            };
            StringBuilder strWhere = CommonPermissionRptService.GetFilterStringBuilder(tempParam, list, list2, list3);
            // These are the localized display texts for the forbid status; the CASE maps 'B' to
            // the first text and every other value to the second.
            string forbidStatus_yes = ResManager.LoadKDString("是", "002006000008988", SubSystemType.BOS, new object[0]);
            string forbidStatus_no = ResManager.LoadKDString("否", "002006000008989", SubSystemType.BOS, new object[0]);
            // On MySQL the statement is prefixed with a dialect marker; other databases get no
            // prefix.
            string prefix = this.Context.DatabaseType == DatabaseType.MySql ? "/*dialect*/ " : "";
            // Placeholders: {0} is the row-number column, {1} the view name, {2} the outer filter
            // WHERE, {3} the locale LCID used by every multilingual join, and {4} the role-scope
            // WHERE applied inside, before the filter. The _l tables are left-joined, so a missing
            // translation leaves the name null but keeps the row.
            string sql = prefix +
@"Create View  {1} as select t2.*,{0} from 
(
select t1.* from (
select u.FUserID,u.FName FUserName,u.FFORBIDSTATUS
,(CASE u.FFORBIDSTATUS WHEN 'B' THEN '" + forbidStatus_yes + @"' ELSE '" + forbidStatus_no + @"' END) FForbidStatusName
,org1.FORGID,org1.FNumber FOrgNumber,org2.FName FOrgName
,t1.FTOPCLASSID,t2.FName FTopClassName
,s1.FID FSUBSYSTEMID,s2.FName FSubsystemName
,e1.FValue FPermissionGroupNumber,e2.FCAPTION FPermissionGroupName,e1.FSEQ FPermissionGroupSEQ 
,p2.FPERMISSIONSTATUS,e4.FCAPTION FPermissionStatusName
,r1.FRoleID,r2.FName FRoleName
from 
t_SEC_SysPermissionInfo p1
inner join t_SEC_SysPermissionInfoEntry p2 on p1.FID= p2.FID 

inner join t_sec_role r1 on p1.FRoleID = r1.FRoleID --角色
left join t_sec_role_l r2 on r2.FRoleID=r1.FRoleID and r2.FLOCALEID={3} --角色多语言 

inner join t_sec_userrolemap uor on uor.FROLEID= r1.FROLEID --用户角色关系
inner join T_SEC_USERORG uo on uo.FENTITYID=uor.FENTITYID --用户组织关系
inner join t_sec_User u on uo.FUserID=u.FUserID --用户
inner join t_org_organizations org1 on org1.FOrgID=uo.FOrgID --组织
left join t_org_organizations_l org2 on org1.FOrgID = org2.FOrgID and org2.FLOCALEID={3} --组织多语言

inner join t_meta_subsystem s1 on p1.FSUBSYSTEMID = s1.FID --子系统
left join t_meta_subsystem_l s2 on s1.FID = s2.FID and s2.FLOCALEID={3} --子系统多语言
inner join T_META_TOPCLASS t1 on t1.FTOPCLASSID= s1.FTOPCLASSID --子系统分组（业务领域）
left join T_META_TOPCLASS_L t2 on t2.FTOPCLASSID= t1.FTOPCLASSID and t2.FLOCALEID={3} --子系统多语言

inner join T_META_FORMENUMITEM e1 on e1.FValue=p2.FGROUP and e1.fid='af6f30ae-8ad4-45d5-9fa9-6da06a690e2c' --枚举值表 是否有权的枚举
left join T_META_FORMENUMITEM_l e2 on e2.fenumid=e1.fenumid and e2.FLOCALEID={3} --枚举多语言

inner join T_META_FORMENUMITEM e3 on e3.FValue=p2.FPERMISSIONSTATUS and e3.fid='a1d6b10c-87d4-4fb0-97f8-3fa983f50c44' --枚举值表 是否有权的枚举
left join T_META_FORMENUMITEM_l e4 on e4.fenumid=e3.fenumid and e4.FLOCALEID={3} --枚举多语言
    {4}
) t1
{2}
) t2";
            string orderbyStr = "";
            // A sort chosen by the user replaces the default order entirely.
            if (filter.FilterParameter.SortString.Length > 0)
            {
                orderbyStr = "order by " + filter.FilterParameter.SortString;
            }
            else
            {
                orderbyStr = "order by FUserID,FOrgNumber,FTOPCLASSID,FSUBSYSTEMID,FPermissionGroupSEQ";
            }

            // The row number becomes FIDENTITYID. With no user sort this gives "ROW_NUMBER()
            // OVER(order by FUserID,FOrgNumber,FTOPCLASSID,FSUBSYSTEMID,FPermissionGroupSEQ)
            // FIDENTITYID".
            KSQL_SEQ = string.Format("ROW_NUMBER() OVER({0}) FIDENTITYID", orderbyStr);

            string strRole = CommonPermissionRptService.GetRoleScopeForPermission(Context, "r1");
            // Without the right to view the report, "1=0" makes the inner WHERE false, so the view
            // is still created but returns no rows.
            if (!CommonPermissionRptService.CanGetReportData(Context, filter)) // 没有查看报表权限
            {
                strRole = "1=0";
            }

            // An empty filter or role scope emits no WHERE clause at all, rather than an empty
            // one.
            sql = string.Format(sql, KSQL_SEQ, tableName, strWhere.Length > 0 ? (" where " + strWhere.ToString()) : "", this.Context.UserLocale.LCID, strRole.Length > 0 ? (" where " + strRole) : "");

            DBUtils.Execute(Context, sql);

            // The base call must follow the view creation, since it works on tableName.
            base.BuilderReportSqlAndTempTable(filter, tableName);
        }

        protected override string GetIdentityFieldIndexSQL(string tableName)
        {
            // No index statement is produced for the identity field.
            return "";
        }

        protected override DataTable GetReportData(string tablename, IRptParams filter)
        {
            // UseMaxdop is set on the parameters before the base retrieval runs.
            filter.UseMaxdop = true;

            return base.GetReportData(tablename, filter);
        }
    }
}
