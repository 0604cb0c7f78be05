/*
 * Builds a field permission report as a database view. For each user, organization, business
 * object and field, it shows one view status and one edit status combined across all of the user's
 * roles in that organization. The organization range and the report's own filter string are merged
 * into one WHERE clause. The view is created under the report table name with a row number column,
 * and the base report builder runs after the view exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.ServiceHelper;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.Report.PlugIn;
using Kingdee.BOS.Core.Report.PlugIn.Args;
using Kingdee.BOS.KDSReport.Rpt;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.ServicePlugIn.Permission
{
    class UserOrgFieldPermissionRptServicePlugin : SysReportBaseService
    {
        /// <summary>
        /// 生成查询sql和临时表
        /// </summary>
        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            base.ReportProperty.TempTableType = Kingdee.BOS.Core.Enums.BOSEnums.Enu_TempTableType.Local;
            StringBuilder filterString = new StringBuilder();
            //组织过滤
            var orgData = filter.FilterParameter.CustomFilter["FOrgRange"];
            // Non-numeric entries are ignored, so "1001, 1002" gives FOrgID in (1001,1002). If
            // none remain, DefaultIfEmpty supplies 0, so "abc" gives FOrgID in (0) rather than an
            // empty IN list.
            if (orgData != null && orgData.ToString().Trim().Length > 0)
            {
                var orgIds = new List<long>();
                foreach (var item in orgData.ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    long orgId;
                    if (long.TryParse(item.Trim(), out orgId))
                    {
                        orgIds.Add(orgId);
                    }
                }
                filterString.AppendFormat("FOrgID in ({0})", string.Join(",", orgIds.DefaultIfEmpty(0L)));
            }
            // The report filter string is joined with " and " only when an organization clause
            // already exists; otherwise it stands alone.
            if (filterString.Length > 0 && !string.IsNullOrWhiteSpace(filter.FilterParameter.FilterString))
            {
                filterString.AppendFormat(" and {0} ", filter.FilterParameter.FilterString);
            }
            else if (!string.IsNullOrWhiteSpace(filter.FilterParameter.FilterString))
            {
                filterString.Append(filter.FilterParameter.FilterString);
            }
            string ksql = string.Empty;

            if (this.Context.DatabaseType == DatabaseType.KingbaseES)
            {
                ksql = "/*dialect*/ ";
            }

            // Placeholders are {0} the row number column, {1} the view name, {2} the WHERE clause,
            // {3} always empty and {4} the locale id. Within each group the status is '2' if any
            // role gives '2', else '0' if any role gives '0', else '1'; for example, roles giving
            // '1' and '0' yield '0'. The inner joins to the enum item table drop any group whose
            // status has no matching item.
            string sql = ksql + @"Create View {1} as select t1.*,{0} from (
                select t.*,e2.FCaption FViewPermissionStatusName,e4.FCaption FEidtPermissionStatusName 
                from (select 
                FUserID,FUserName
                ,FOrgNumber,FOrgName,FOrgID
                ,FTOPCLASSID,FTopClassName
                ,FSubSystemNumber,FSubSystemName
                ,FObjectTypeID,FObjectTypeName
                ,FEntityID,FFieldKey
                ,case when max(FViewPermissionStatusNumber) ='2' then '2' when min(FViewPermissionStatusNumber) ='0' then '0' else '1' end FViewPermissionStatusNumber 
                ,case when max(FEditPermissionStatusNumber) ='2' then '2' when min(FEditPermissionStatusNumber) ='0' then '0' else '1' end FEditPermissionStatusNumber 
                from 
                (
                select distinct 
                u.FUserID,u.FName FUserName
                ,org1.FNumber FOrgNumber,org2.FName FOrgName,org1.FOrgID
                ,r1.FNumber FRoleNumber,r2.FName FRoleName
                ,t1.FTOPCLASSID, t2.FName FTopClassName
                ,s1.FNUMBER FSubSystemNumber,s2.FName FSubSystemName
                ,o1.FID FObjectTypeID, o2.FName FObjectTypeName
                ,f2.FEntityID,f2.FFieldKey
                ,f2.FView FViewPermissionStatusNumber
                ,f2.FEdit FEditPermissionStatusNumber

                from T_SEC_FIELDPERMISSION f1 --字段授权
                inner join T_SEC_FIELDPERMISSIONENTRY f2 on f1.FITEMID=f2.FITEMID --字段授权明细

                inner join t_sec_role r1 on f1.FRoleID = r1.FRoleID --角色
                left join t_sec_role_l r2 on r2.FRoleID=r1.FRoleID and r2.FLOCALEID={4} --角色多语言 

                inner join t_sec_userrolemap uor on uor.FROLEID= r1.FROLEID --用户角色关系
                inner join T_SEC_USERORG uo on uo.FENTITYID=uor.FENTITYID --用户组织关系
                inner join t_sec_User u on uo.FUserID=u.FUserID --用户
                inner join t_org_organizations org1 on org1.FOrgID=uo.FOrgID --组织
                left join t_org_organizations_l org2 on org1.FOrgID = org2.FOrgID and org2.FLOCALEID={4} --组织多语言

                inner join t_meta_objectType o1 on f1.FObjectTypeID=o1.FID
                left join v_meta_objectType_l o2 on f1.FObjectTypeId= o2.FID and o2.FLOCALEID={4} --业务对象多语言
                inner join t_meta_subsystem s1 on o1.FSUBSYSID = s1.FID --子系统
                left join t_meta_subsystem_l s2 on s1.FID = s2.FID and s2.FLOCALEID={4} --子系统多语言
                inner join T_META_TOPCLASS t1 on t1.FTOPCLASSID= s1.FTOPCLASSID --子系统分组（业务领域）
                left join T_META_TOPCLASS_L t2 on t2.FTOPCLASSID= t1.FTOPCLASSID and t2.FLOCALEID={4} --子系统多语言

                ) t
                group by 
                FUserID,FUserName
                ,FOrgNumber,FOrgName,FOrgID
                ,FTOPCLASSID,FTopClassName
                ,FSubSystemNumber,FSubSystemName
                ,FObjectTypeID,FObjectTypeName
                ,FEntityID,FFieldKey
                ) t
                inner join T_META_FORMENUMITEM e1 on e1.FValue=t.FViewPermissionStatusNumber and e1.fid='a1d6b10c-87d4-4fb0-97f8-3fa983f50c44' --枚举值表 是否有权的枚举
                left join T_META_FORMENUMITEM_l e2 on e2.fenumid=e1.fenumid and e2.FLOCALEID={4} --枚举多语言
                inner join T_META_FORMENUMITEM e3 on e3.FValue=t.FEditPermissionStatusNumber and e3.fid='a1d6b10c-87d4-4fb0-97f8-3fa983f50c44' --枚举值表 是否有权的枚举
                left join T_META_FORMENUMITEM_l e4 on e4.fenumid=e3.fenumid and e4.FLOCALEID={4} --枚举多语言

                ) t1
                {2}
                {3}";
            var orderbystring = "order by FUserName,FOrgName,FTopClassName,FSubSystemName,FObjectTypeName,FEntityID,FFieldKey";
            // Rows are numbered in the report's display order, producing FIDENTITYID inside the
            // view.
            KSQL_SEQ = string.Format("ROW_NUMBER() OVER({0}) FIDENTITYID", orderbystring);
            sql = string.Format(sql, KSQL_SEQ, tableName, filterString.Length > 0 ? " where " + filterString.ToString() : "", "", this.Context.UserLocale.LCID);

            // The view is created under the table name passed in before the base builder runs with
            // that same name.
            DBUtils.Execute(Context, sql);

            base.BuilderReportSqlAndTempTable(filter, tableName);
        }


        /// <summary>
        /// Returns no index statement for the identity column, since tableName names a view here.
        /// </summary>
        protected override string GetIdentityFieldIndexSQL(string tableName)
        {
            return "";
        }
    }
}
