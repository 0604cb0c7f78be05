/*
 * Builds the field permission report by creating a view, named by tableName, that has one row per
 * user, organization, role, business object and field. Each row carries the view and edit
 * permission states together with localized labels. The filter and sort come from the report
 * parameters, and role scope comes from CommonPermissionRptService. A ROW_NUMBER column gives each
 * row its identity, which is why GetIdentityFieldIndexSQL adds none. After the view is created,
 * the base class builds the report from it.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core;
using static Kingdee.BOS.Core.Enums.BOSEnums;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.ServicePlugIn.Permission
{
    /// <summary>
    /// 字段权限报表
    /// </summary>
    public class FieldPermissionRptServicePlugin : SysReportBaseService
    {
        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            //指定使用直接生成临时表。
            //可以避免当源表没有纳入租户分配时，系统将自动给源表创建视图。
            this.ReportProperty.TempTableType = Enu_TempTableType.UserDbTable;

            // The three lists match by position: FUserId maps to FUserID as a number, and the two
            // states and the forbid status map as strings. All three must keep the same length and
            // order.
            IRptParams filterInner = filter;
            List<string> filterFields = new List<string>() { "FUserId", "FViewPerState", "FEditPerState", "FForbidStatus" };
            List<string> tableFields = new List<string>() { "FUserID", "FViewPermissionStatusNumber", "FEditPermissionStatusNumber", "FForbidStatus" };
            List<CommonPermissionRptService.FieldType> fieldTypeList = new List<CommonPermissionRptService.FieldType>()
            {
                CommonPermissionRptService.FieldType.intField,
                CommonPermissionRptService.FieldType.strField,
                CommonPermissionRptService.FieldType.strField,
                CommonPermissionRptService.FieldType.strField
            };
            //权限报表-过滤条件SQL
            StringBuilder whereSql = CommonPermissionRptService.GetFilterStringBuilder(filterInner, filterFields, tableFields, fieldTypeList);


            // In the CASE expressions below, status '0' shows mYes, '2' shows mNo, and any other
            // value shows mNotYes.
            string mYes = ResManager.LoadKDString(@"有权", "002006030027826", SubSystemType.BOS); //("有权");
            string mNo = ResManager.LoadKDString(@"禁止", "002006030027824", SubSystemType.BOS); //("禁止");
            string mNotYes = ResManager.LoadKDString(@"无权", "002006030027825", SubSystemType.BOS); //("无权");
            
            //获取注册语言的"是""否"
            //"002006000008988"--"是","002006000008989"--"否"
            string mIsYes = ResManager.LoadKDString(@"是", "002006000008988", SubSystemType.BOS); //("是");
            string mIsNo = ResManager.LoadKDString(@"否", "002006000008989", SubSystemType.BOS); //("否");

            string hQuotes = (Context.DatabaseType == Kingdee.BOS.DatabaseType.Oracle) ? "/*dialect*/ " : ""; //Oracle数据库创建视图前面需要额外加前缀

            // Placeholders: {0} the row-number column, {1} the view name, {2} the outer user
            // filter applied to t1's columns, {3} the locale LCID for every language join, and {4}
            // the role scope inside the inner query. DISTINCT removes rows repeated by the joins.
            string strSQL = hQuotes + @"Create View  {1} as select t2.*,{0} from 
(select t1.* from (
select distinct u.FName FUserName,u.FUserID,u.FFORBIDSTATUS
,(CASE u.FFORBIDSTATUS WHEN 'B' THEN '" + mIsYes + @"' ELSE '" + mIsNo + @"' END) FForbidStatusName
,org1.FNumber FOrgNumber,org2.FName FOrgName,org1.FOrgID
,r1.FNumber FRoleNumber,r2.FName FRoleName,r1.FRoleID
,t1.FTOPCLASSID, t2.FName FTopClassName
,s1.FNUMBER FSubSystemNumber,s2.FName FSubSystemName
,o1.FID FObjectTypeID, o2.FName FObjectTypeName
,f2.FFieldKey ,f2.FFieldKey FFieldName,f2.FEntityID
,f2.FView FViewPermissionStatusNumber
,(CASE f2.FView WHEN '0' THEN '" + mYes + @"' WHEN '2' THEN '" + mNo + @"' ELSE '" + mNotYes + @"' END) FViewPermissionStatusName 
,f2.FEdit FEditPermissionStatusNumber
,(CASE f2.FEdit WHEN '0' THEN '" + mYes + @"' WHEN '2' THEN '" + mNo + @"' ELSE '" + mNotYes + @"' END) FEidtPermissionStatusName 
from T_SEC_FIELDPERMISSION f1
inner join T_SEC_FIELDPERMISSIONEntry f2 on f1.FITEMID=f2.FITEMID

inner join t_sec_role r1 on f1.FRoleID = r1.FRoleID --角色
left join t_sec_role_l r2 on r2.FRoleID=r1.FRoleID and r2.FLOCALEID={3} --角色多语言 

inner join t_sec_userrolemap uor on uor.FROLEID= r1.FROLEID --用户角色关系
inner join T_SEC_USERORG uo on uo.FENTITYID=uor.FENTITYID --用户组织关系
inner join t_sec_User u on uo.FUserID=u.FUserID --用户
inner join t_org_organizations org1 on org1.FOrgID=uo.FOrgID --组织
left join t_org_organizations_l org2 on org1.FOrgID = org2.FOrgID and org2.FLOCALEID={3} --组织多语言

inner join t_meta_objectType o1 on f1.FObjectTypeID=o1.FID
left join v_meta_objectType_l o2 on f1.FObjectTypeId= o2.FID and o2.FLOCALEID={3} --业务对象多语言
inner join t_meta_subsystem s1 on o1.FSUBSYSID = s1.FID --子系统
left join t_meta_subsystem_l s2 on s1.FID = s2.FID and s2.FLOCALEID={3} --子系统多语言
inner join T_META_TOPCLASS t1 on t1.FTOPCLASSID= s1.FTOPCLASSID --子系统分组（业务领域）
left join T_META_TOPCLASS_L t2 on t2.FTOPCLASSID= t1.FTOPCLASSID and t2.FLOCALEID={3} --子系统多语言

--inner join T_META_FORMENUMITEM e1 on e1.FValue=f2.FView and e1.fid='a1d6b10c-87d4-4fb0-97f8-3fa983f50c44' --枚举值表 是否有权的枚举
--inner join T_META_FORMENUMITEM_l e2 on e2.fenumid=e1.fenumid and e2.FLOCALEID={3} --枚举多语言

--inner join T_META_FORMENUMITEM e3 on e3.FValue=f2.FEdit and e3.fid='a1d6b10c-87d4-4fb0-97f8-3fa983f50c44' --枚举值表 是否有权的枚举
--inner join T_META_FORMENUMITEM_l e4 on e4.fenumid=e3.fenumid and e4.FLOCALEID={3} --枚举多语言
    {4}
) t1
{2}
) t2";

            string ksqlOrder;
            // A user sort replaces the default columns, but FEntityID and FFieldName are always
            // appended. For example, sort "FUserName" gives "order by
            // FUserName,FEntityID,FFieldName".
            if (filter.FilterParameter.SortString.Length > 0)
            {
                ksqlOrder = "order by " + filter.FilterParameter.SortString;
            }
            else
            {
                ksqlOrder = "order by FUserName,FOrgName,FTopClassName,FSubSystemName,FObjectTypeName";
            }
            ksqlOrder = ksqlOrder + ",FEntityID,FFieldName";

            // The same expression is stored in KSQL_SEQ and placed in the view as column {0},
            // numbering rows as FIDENTITYID in that order.
            KSQL_SEQ = string.Format("ROW_NUMBER() OVER({0}) FIDENTITYID", ksqlOrder);


            #region 获取角色范围
            //角色范围
            string roleScopeSql = CommonPermissionRptService.GetRoleScopeForPermission(this.Context, "r1");
            #endregion

            //是否只允许查看
            bool noDataMode = true;

            //构造报表数据调用参数
            object objParent = null;//打开报表的父菜单

            // CustomParams must hold OpenParameter. Opening from "HomePage" or "User" shows data;
            // any other parent shows data only when CanGetReportData allows it.
            Dictionary<string, object> paraOpSrc = filter.CustomParams["OpenParameter"] as Dictionary<string, object>;
            if (paraOpSrc.TryGetValue("Parent", out objParent))
            {
                if (objParent.ToString() == "HomePage" || objParent.ToString() == "User")
                {
                    noDataMode = false;
                }
            }
            //super admin user can see all role
            if (CommonPermissionRptService.CanGetReportData(this.Context, filter))
            {
                noDataMode = false;
            }

            // '1=0' keeps the view's columns but returns no rows.
            if (noDataMode)
            {
                roleScopeSql = "1=0";
            }

            // An empty role scope or an empty filter adds no WHERE at its level.
            strSQL = string.Format(strSQL, KSQL_SEQ, tableName, whereSql.Length > 0 ? " where " + whereSql.ToString() : "", this.Context.UserLocale.LCID, roleScopeSql.Length>0? " where "+roleScopeSql:"");

            // The view is created first, and then the base build runs with the same tableName.
            DBUtils.Execute(this.Context, strSQL);
            base.BuilderReportSqlAndTempTable(filter, tableName);
        }

        protected override string GetIdentityFieldIndexSQL(string tableName)
        {
            //由于已经在临时表生成了自增列，所以不需要附加此项目。
            return "";
        }

        
    }
}
