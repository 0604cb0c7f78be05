/*
 * Builds a report listing users with their organizations, roles and disabled status into a temp
 * table supplied by the report framework. Initialize records the current user's types and, for
 * organization-type users, their admin organizations. GetReportHeaders picks the columns, adding
 * organization columns only in multi-org mode. BuilderReportSqlAndTempTable fills a SELECT INTO
 * template, appends the parsed filter text, the custom organization, role-range and status filters
 * and an ORDER BY, then executes it. It sets the base class's KSQL_SEQ row-number expression and
 * calls the base method afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Kingdee.BOS;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.SQL.Dom.Expr;
using Kingdee.BOS.SQL.Parser;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.ServicePlugIn.UserManage
{
    /// <summary>
    /// 用户综合信息查询报表
    /// </summary>
    public class UserComprehensiveQueryRptServicePlugIn : SysReportBaseService
    {
        private long _lngUserId;
        private List<UserType> _lstUserTypes;
        private List<Kingdee.BOS.Core.Permission.Organization> _lstOrgs;


        public override void Initialize()
        {
            IPermissionService permissionService = ServiceHelper.GetService<IPermissionService>();
            _lstUserTypes = permissionService.AbtainUserType(this.Context);
            // Admin organizations are fetched only when the first user type returned is
            // Organization.
            if (_lstUserTypes[0] == UserType.Organization)
            {
                _lstOrgs = permissionService.GetUserAdminOrg(this.Context);
            }
            base.Initialize();
        }


        public override ReportHeader GetReportHeaders(IRptParams filter)
        {
            ReportHeader header = new ReportHeader();
            // In multi-org mode the headers include organization number and name; otherwise only
            // user, role and status columns are shown.
            if (this.Context.IsMultiOrg)
            {
                header.AddChild("FUserId", new LocaleValue(ResManager.LoadKDString("用户名称", "002006030002506", SubSystemType.BOS), this.Context.UserLocale.LCID));
                header.AddChild("FOrgNumber", new LocaleValue(ResManager.LoadKDString("组织编码", "002006030021106", SubSystemType.BOS)));
                header.AddChild("FOrgName", new LocaleValue(ResManager.LoadKDString("组织名称", "002006030002512", SubSystemType.BOS), this.Context.UserLocale.LCID));
                header.AddChild("FRoleNumber", new LocaleValue(ResManager.LoadKDString("角色编码", "002006030021107", SubSystemType.BOS)));
                header.AddChild("FRoleName", new LocaleValue(ResManager.LoadKDString("角色名称", "002006030002518", SubSystemType.BOS), this.Context.UserLocale.LCID));
                header.AddChild("FUserStatus", new LocaleValue(ResManager.LoadKDString("禁用状态", "002006030021109", SubSystemType.BOS)));
            }
            else
            {
                header.AddChild("FUserId", new LocaleValue(ResManager.LoadKDString("用户名称", "002006030002506", SubSystemType.BOS), this.Context.UserLocale.LCID));
                header.AddChild("FRoleNumber", new LocaleValue(ResManager.LoadKDString("角色编码", "002006030021107", SubSystemType.BOS)));
                header.AddChild("FRoleName", new LocaleValue(ResManager.LoadKDString("角色名称", "002006030002518", SubSystemType.BOS), this.Context.UserLocale.LCID));
                header.AddChild("FUserStatus", new LocaleValue(ResManager.LoadKDString("禁用状态", "002006030021109", SubSystemType.BOS)));
            }
           
            return header;
        }


        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            // The Oracle dialect prefix is prepended so the statement still begins with it after
            // formatting.
            string dialectPrefix = this.Context.DatabaseType == DatabaseType.Oracle ? "/*dialect*/ " : "";//分析Oracle执行计划
            // Placeholders: {0} row-number column, {1} temp table, {2} locale id for the name
            // tables, {3} inner ORDER BY (empty on Oracle). Left joins keep users that lack
            // organizations or roles, and users of type '2' are excluded. Forbid status 'A' shows
            // the localized "否" text and any other value "是".
            string sql = dialectPrefix + @"select a.* ,{0}
                         into {1} from  (select t1.FName FUserId,t8.FNumber  FOrgNumber, t6.FName FOrgName,t4.FNumber FRoleNumber,t5.FName FRoleName,(case t1.FForBidStatus  when 'A' then N'" + ResManager.LoadKDString("否", "002013030013966", SubSystemType.BOS) + "' else N'" + ResManager.LoadKDString("是", "002013030013963", SubSystemType.BOS) + "' end) FUserStatus ,\r\n                        t2.FOrgID , t4.FRoleID ,t1.FForBidStatus,t1.FUSERTYPE FUserType\r\n                        from t_sec_user t1\r\n                        left join t_sec_userorg t2 \r\n                        on t1.FUserID = t2.FuserID \r\n                        left join t_sec_userrolemap t3 \r\n                        on t2.FENTITYID = t3.FENTITYID\r\n                        left join t_sec_role t4  on t3.FROLEID= t4.FROLEID\r\n                        left join t_sec_role t7 on t4.FRoleID = t7.FRoleID\r\n                        left join t_sec_role_l t5 on  t7.FRoleID = t5.FRoleID AND  t5.FLocaleID = {2}   \r\n                        left join t_org_organizations t8 on t2.FOrgID = t8.FOrgID \r\n                        left join  t_org_organizations_l t6  on t8.FOrgID = t6.FOrgID AND  t6.FLocaleID = {2} \r\n                        {3}\r\n                         )a  Where 1 = 1 AND FUserType<>'2'\r\n                        ";

            string strFilter = "";
            string strOrder = "";

            // The parsed filter expression is appended right after the template's WHERE clause,
            // ahead of the custom filters.
            if (!StringUtils.IsEmpty(filter.FilterParameter.FilterString))
            {
                SqlExprParser parser = new SqlExprParser(filter.FilterParameter.FilterString);
                SqlExpr expr = parser.expr();
                sql = sql + " AND " + expr.toString();
            }

            // 排序
            if (StringUtils.IsEmpty(filter.FilterParameter.SortString) || !IsSortList(filter.FilterParameter.SortString))
            {
                // 未指定排序规则，使用单据的默认排序规则排序
                strOrder = " order by FUserId,FOrgName,FRoleName,FUserStatus";
            }
            else
            {
                // The caller's sort text is used only after IsSortList has accepted every item in
                // it.
                strOrder = " order by " + filter.FilterParameter.SortString;
            }

            // Organization filtering applies only when FOrgId holds a value; a null value adds no
            // organization condition.
            object oOrgID = filter.FilterParameter.CustomFilter["FOrgId"];
            // 如果设置了组织值，根据组织值过滤
            if (oOrgID != null)
            {
                string strOrgIds = Convert.ToString(oOrgID);
                if (strOrgIds != "")
                {
                    long orgIdValue;
                    // Keeps only items that parse as long after trimming; e.g. "1, 2,x" becomes
                    // "1,2".
                    var safeOrgIds = strOrgIds.Split(',').Select(p => p.Trim()).Where(p => long.TryParse(p, out orgIdValue));
                    strFilter = strFilter + " AND FOrgID in (" + String.Join(",", safeOrgIds) + ") ";
                }
                else if (this.Context.UserId != FormConst.AdministratorID)
                {
                    // 无指定组织，有使用权限的组织
                    List<Kingdee.BOS.Core.Permission.Organization> orgs = ServiceFactory.GetPermissionService(Context).GetUserAdminOrg(Context);

                    // A non-administrator with no organization chosen is limited to their admin
                    // organizations, and having none filters out every row.
                    if (orgs.Count() > 0)
                    {
                        var orgIds = orgs.Select(p => p.Id);
                        // 限制了使用权限
                        strFilter = strFilter + " AND FOrgID in (" + String.Join(",", orgIds) + ") ";
                    }
                    else
                        strFilter += " AND 1=2 "; // 根本没授权组织，过滤掉所有的数据
                }
            }

            //按角色编码进行过滤
            DynamicObject fv = filter.FilterParameter.CustomFilter["FRoleIdFrom"] as DynamicObject;
            // Role codes are compared as text, inclusive at both ends, with single quotes doubled
            // inside the literal.
            if (fv != null && fv.ToString() != "")
            {
                string number = Convert.ToString(fv["FNumber"]).Replace("'", "''");
                strFilter = strFilter + " AND FRoleNumber>='" + number + "'";
            }

            DynamicObject tv = filter.FilterParameter.CustomFilter["FRoleIdTo"] as DynamicObject;
            if (tv != null && tv.ToString() != "")
            {
                string number = Convert.ToString(tv["FNumber"]).Replace("'", "''");
                strFilter = strFilter + " AND FRoleNumber<='" + number + "'";
            }

            object oUserStatusCK = filter.FilterParameter.CustomFilter["FUserStatus"];
            // 如果设置了禁用状态检查项，根据禁用状态检查项值过滤
            if (oUserStatusCK != null)
            {
                // An unchecked box keeps only users not disabled, matched on the same localized
                // "否" text the CASE expression produces, so both must come from the same resource
                // key.
                bool bUserStatusCK = Convert.ToBoolean(oUserStatusCK);
                if (!bUserStatusCK)
                    strFilter = strFilter + " AND FUserStatus =N'" + ResManager.LoadKDString("否", "002013030013966", SubSystemType.BOS) + "' ";
            }
            // Final order of parts: template, parsed filter, custom filters, then ORDER BY.
            sql = sql + strFilter + strOrder;
            // The row number follows the same ordering as the result, so FIDENTITYID matches
            // display order.
            KSQL_SEQ = string.Format("ROW_NUMBER() OVER({0}) FIDENTITYID", strOrder);
            // On Oracle {3} is left empty, so the inner query carries no ORDER BY.
            string execSql = string.Format(sql, KSQL_SEQ, tableName, Context.UserLocale.LCID,Context.DatabaseType == DatabaseType.Oracle?"":strOrder);
            DBUtils.Execute(this.Context, execSql);

            base.BuilderReportSqlAndTempTable(filter, tableName);
        }

        /// <summary>
        /// Accepts a sort string only if each comma-separated item is an identifier, dots allowed,
        /// optionally followed by ASC or DESC; e.g. "FUserId desc, FOrgName" passes, "FDate desc
        /// nulls last" fails.
        /// </summary>
        private static bool IsSortList(string sortString)
        {
            return sortString.Split(',').All(p => Regex.IsMatch(p, @"^\s*[A-Za-z_][A-Za-z0-9_.]*(\s+(ASC|DESC))?\s*$", RegexOptions.IgnoreCase));
        }
    }
}
