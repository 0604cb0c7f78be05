/*
 * Builds a role field-permission report by creating a database view, named after the given table,
 * that lists each role, business object and field with its view and edit permission codes and
 * their localized labels. A shared helper maps filter values onto view columns, while the role
 * scope and an optional forbid-status condition restrict the inner rows. A row number over the
 * requested or default sort becomes FIDENTITYID, and the view is executed before base report
 * processing runs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Reflection;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.App.ServicePlugIn.Permission;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.ServicePlugIn.Permission
{
    /// <summary>
    /// 角色字段权限报表插件
    /// </summary>
    public class RoleFieldPermissionRptServicePlugin : SysReportBaseService
    {      
        /// <summary>
        /// 报表构建SQL和临时表语句
        /// </summary>
        /// <param name="filter">过滤条件</param>
        /// <param name="tableName">表示创建的临时表的表名</param>
        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            this.ReportProperty.TempTableType = BOSEnums.Enu_TempTableType.CreateGlobalTempTable;

            
            // These are parallel lists: FViewPerState filters FViewPermissionStatusNumber and
            // FEditPerState filters FEditPermissionStatusNumber, and both are compared as strings.
            List<string> filterFieldNameList = new List<string>() { "FViewPerState", "FEditPerState" };
            List<string> targetFieldNameList = new List<string>() { "FViewPermissionStatusNumber", "FEditPermissionStatusNumber" };
            List<CommonPermissionRptService.FieldType> fieldTypeList = new List<CommonPermissionRptService.FieldType>() { CommonPermissionRptService.FieldType.strField, CommonPermissionRptService.FieldType.strField };
            StringBuilder filterStringBuilder = CommonPermissionRptService.GetFilterStringBuilder(filter, filterFieldNameList, targetFieldNameList, fieldTypeList);

            // These localized labels are embedded in the CASE expressions below: code '0' shows
            // the first label, '2' the second, and any other value, including NULL, the third.
            string textPermission = Kingdee.BOS.Resource.ResManager.LoadKDString("有权", "002006030027826", SubSystemType.BOS, new object[0]);
            string textForbid = Kingdee.BOS.Resource.ResManager.LoadKDString("禁止", "002006030027824", SubSystemType.BOS, new object[0]);
            string textNoPermission = Kingdee.BOS.Resource.ResManager.LoadKDString("无权", "002006030027825", SubSystemType.BOS, new object[0]);
            
            var permFilterStateValue = string.Empty;
            // FForbidStatus is read only when the custom filter exists and defines it; a null
            // value leaves the string empty, which later adds no condition.
            if (filter.FilterParameter.CustomFilter != null && filter.FilterParameter.CustomFilter.DynamicObjectType.Properties.ContainsKey("FForbidStatus"))
            {
                var objValue = filter.FilterParameter.CustomFilter["FForbidStatus"];
                permFilterStateValue = (objValue==null) ? string.Empty : objValue.ToString();
            }

            var labelYes = Kingdee.BOS.Resource.ResManager.LoadKDString("是", "002006000008988", SubSystemType.BOS, new object[] { });
            var labelNo = Kingdee.BOS.Resource.ResManager.LoadKDString("否", "002006000008989", SubSystemType.BOS, new object[] { });

            var comment = (base.Context.DatabaseType == DatabaseType.Oracle) ? "/*dialect*/ " : "";
            // Placeholders: {0} is the row-number column, {1} the view name, {2} the outer WHERE
            // built from filter values against the mapped status columns, {3} the user's locale id
            // for every multilingual join, and {4} the inner WHERE holding role scope and forbid
            // status. FFieldName repeats FFieldKey, and DISTINCT collapses duplicate rows.
            string sql = comment + @"Create View  {1} as select t2.*,{0} from 
(select distinct FRoleNumber,FRoleName,FRoleID
,FTOPCLASSID,FTopClassName
,FSubSystemNumber,FSubSystemName
,FObjectTypeID,FObjectTypeName
,FFieldKey ,FFieldName,FEntityID
,FViewPermissionStatusNumber,FViewPermissionStatusName 
,FEditPermissionStatusNumber,FEidtPermissionStatusName 
,FForbidStatusName
from (
select r1.FNumber FRoleNumber,r2.FName FRoleName,r1.FRoleID
,t1.FTOPCLASSID, t2.FName FTopClassName
,s1.FNUMBER FSubSystemNumber,s2.FName FSubSystemName
,o1.FID FObjectTypeID, o2.FName FObjectTypeName
,f2.FFieldKey ,f2.FFieldKey FFieldName,f2.FEntityID
,f2.FView FViewPermissionStatusNumber
,(CASE f2.FView WHEN '0' THEN '" + textPermission + @"' WHEN '2' THEN '" + textForbid + @"' ELSE '" + textNoPermission + @"' END) FViewPermissionStatusName 
,f2.FEdit FEditPermissionStatusNumber
,(CASE f2.FEdit WHEN '0' THEN '" + textPermission + @"' WHEN '2' THEN '" + textForbid + @"' ELSE '" + textNoPermission + @"' END) FEidtPermissionStatusName 
,(CASE r1.FFORBIDSTATUS WHEN 'B' THEN '" + labelYes + @"' ELSE '" + labelNo + @"' END) FForbidStatusName
from 
T_SEC_FIELDPERMISSION f1
inner join T_SEC_FIELDPERMISSIONEntry f2 on f1.FITEMID=f2.FITEMID

inner join t_sec_role r1 on f1.FRoleID = r1.FRoleID --角色
left join t_sec_role_l r2 on r2.FRoleID=r1.FRoleID and r2.FLOCALEID={3} --角色多语言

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

            // The sort becomes the OVER clause of ROW_NUMBER, so FIDENTITYID follows report order,
            // and FEntityID and FFieldName are always appended. With no sort string the result is
            // "order by
            // FRoleName,FTopClassName,FSubSystemName,FObjectTypeName,FEntityID,FFieldName".
            string sortSql = string.Empty;
            if (filter.FilterParameter.SortString.Length > 0)
            {
                sortSql = string.Format("order by {0}", filter.FilterParameter.SortString);
            }
            else
            {
                sortSql = string.Format("order by FRoleName,FTopClassName,FSubSystemName,FObjectTypeName");
            }
            sortSql += ",FEntityID,FFieldName";
            this.KSQL_SEQ = string.Format("ROW_NUMBER() OVER({0}) FIDENTITYID", sortSql);
            string filterSql = filterStringBuilder.ToString();
            string permissionRoleScope = CommonPermissionRptService.GetRoleScopeForPermission(this.Context, "r1");
            // An empty forbid value or the combined value "A,B" (in any case) adds no condition.
            // Any other value, such as "B", becomes r1.FFORBIDSTATUS ='B' with single quotes
            // doubled; it is joined to an existing role scope by AND, or stands alone otherwise.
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

            // Each WHERE keyword is added only when its condition string is non-empty, so an empty
            // filter or scope leaves that query level unfiltered.
            sql = string.Format(sql, this.KSQL_SEQ, tableName
                , filterSql.Length > 0 ? (" where " + filterStringBuilder.ToString()) : ""
                , base.Context.UserLocale.LCID
                , permissionRoleScope.Length > 0 ? (" where " + permissionRoleScope) : ""
                );
            // The view is created in the database before base processing runs with the same table
            // name.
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
            // Returns an empty statement, so no identity index SQL is supplied for the view.
            return "";
        }

    }
}
