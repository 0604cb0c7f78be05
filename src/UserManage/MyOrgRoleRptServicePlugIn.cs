/*
 * A report service listing users with their organizations and roles. Initialize reads the user's
 * types and, when the first one is Admin, the organizations that user administers.
 * GetReportHeaders returns user, organization and role columns in multi-org mode and leaves out
 * the organization columns otherwise. BuilderReportSqlAndTempTable builds one SELECT INTO the
 * given table name over the user, organization and role tables, appends the filter expression,
 * organization list, role-number range and status condition, numbers the rows in report order, and
 * executes it before calling the base.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Kingdee.BOS.App.ServicePlugIn.UserManage
{
    /// <summary>
    /// 我的组织与角色报表服务
    /// </summary>
    public class MyOrgRoleRptServicePlugIn : SysReportBaseService
    {
        long _lngUserId;
        /// <summary>
        /// Only the first element is checked in Initialize.
        /// </summary>
        List<UserType> _lstUserTypes;
        /// <summary>
        /// Filled only when the first user type is Admin; otherwise it stays null.
        /// </summary>
        List<Kingdee.BOS.Core.Permission.Organization> _lstOrgs;

        public override void Initialize()
        {
            // An empty list from AbtainUserType makes the index read below throw
            // ArgumentOutOfRangeException.
            var permissionService = ServiceHelper.GetService<IPermissionService>();
            //取用户类型参数
            _lstUserTypes = permissionService.AbtainUserType(this.Context);

            //如果是管理员登录
            if (_lstUserTypes[0] == UserType.Admin)
            {
                //获取用户授权管理的组织
                _lstOrgs = permissionService.GetUserAdminOrg(this.Context);
            }

            base.Initialize();
        }

        /// <summary>
        /// 获取报表列头
        /// </summary>
        /// <param name="filter">过滤条件</param>
        /// <returns></returns>
        public override ReportHeader GetReportHeaders(IRptParams filter)
        {
            ReportHeader header = new ReportHeader();

            // The header keys match the column aliases in the SQL; in single-org mode the query
            // still returns FOrgNumber and FOrgName, but no header is added for them.
            if (this.Context.IsMultiOrg)
            {
                header.AddChild("FUserName", new LocaleValue(ResManager.LoadKDString("用户名称", "002006030002506", SubSystemType.BOS), this.Context.UserLocale.LCID));
                header.AddChild("FOrgNumber", new LocaleValue(ResManager.LoadKDString("组织编码", "002006030021106", SubSystemType.BOS), this.Context.UserLocale.LCID));
                header.AddChild("FOrgName", new LocaleValue(ResManager.LoadKDString("组织名称", "002006030002512", SubSystemType.BOS), this.Context.UserLocale.LCID));
                header.AddChild("FRoleNumber", new LocaleValue(ResManager.LoadKDString("角色编码", "002006030021107", SubSystemType.BOS), this.Context.UserLocale.LCID));
                header.AddChild("FRoleName", new LocaleValue(ResManager.LoadKDString("角色名称", "002006030002518", SubSystemType.BOS), this.Context.UserLocale.LCID));
            }
            else
            {
                header.AddChild("FUserName", new LocaleValue(ResManager.LoadKDString("用户名称", "002006030002506", SubSystemType.BOS), this.Context.UserLocale.LCID));
                header.AddChild("FRoleNumber", new LocaleValue(ResManager.LoadKDString("角色编码", "002006030021107", SubSystemType.BOS), this.Context.UserLocale.LCID));
                header.AddChild("FRoleName", new LocaleValue(ResManager.LoadKDString("角色名称", "002006030002518", SubSystemType.BOS), this.Context.UserLocale.LCID));
            }

            return header;
        }

        /// <summary>
        /// 由自定义组织机构报表，构建报表查询xsql，并执行临时表创建
        /// 此方法会在取报表数据之前，进行一次调用，适合与由报表服务附加Sql(xsql)话方式进行查询的报表，对于自定义报表，可重写此方法
        /// </summary>
        /// <param name="filter">过滤条件</param>
        /// <param name="tableName">临时表名</param>
        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            // Only Oracle connections get the dialect marker in front of the statement.
            string dialectPrefix = this.Context.DatabaseType == DatabaseType.Oracle ? "/*dialect*/ " : "";

            // Placeholders: {0} is the row-number column, {1} the temp table and {2} the locale id
            // used for role and organization names. Left joins keep users with no organization or
            // role, with nulls in those columns. FUserStatus shows the localized normal label for
            // FForBidStatus 'A' and the disabled label for any other value. Because this is a
            // format string, any braces appended later must be doubled.
            string strSql = dialectPrefix + @"select a.* ,{0}
                         into {1} from  (select t1.FName FUserName,t1.FUserId,t8.FNumber  FOrgNumber, t6.FName FOrgName,t4.FNumber FRoleNumber,t5.FName FRoleName,(case t1.FForBidStatus  when 'A' then N'" + ResManager.LoadKDString("正常", "002057030010819", SubSystemType.BOS) + @"' else N'" + ResManager.LoadKDString("已禁用", "002057030009202", SubSystemType.BOS) + @"' end) FUserStatus ,t2.FOrgID , t4.FRoleID   from t_sec_user t1
                        left join t_sec_userorg t2 
                        on t1.FUserID = t2.FuserID 
                        left join t_sec_userrolemap t3 
                        on t2.FENTITYID = t3.FENTITYID
                        left join t_sec_role t4  on t3.FROLEID= t4.FROLEID
                        left join t_sec_role_l t5 on  t4.FRoleID = t5.FRoleID AND  t5.FLocaleID = '{2}'   
                        left join t_org_organizations t8 on t2.FOrgID = t8.FOrgID 
                        left join  t_org_organizations_l t6  on t8.FOrgID = t6.FOrgID AND  t6.FLocaleID = '{2}' 
                         )a  Where 1 = 1 
                        ";
            string whereStr = "";
            string orderStr = "";
            //排序条件
            if (StringUtils.IsEmpty(filter.FilterParameter.SortString) || !IsValidSortString(filter.FilterParameter.SortString))
            {
                // Used when no sort is given or IsValidSortString rejects it, so only checked
                // column names reach the ORDER BY.
                orderStr = " order by FUserName,FOrgID,FRoleId,FUserStatus";
            }
            else
                orderStr = " Order By " + filter.FilterParameter.SortString;

            //过滤条件
            if (!StringUtils.IsEmpty(filter.FilterParameter.FilterString))
            {
                // The filter text is parsed and written out again by SqlExprParser, then its
                // braces are doubled so the final string.Format keeps them as literal braces.
                var parser = new Kingdee.BOS.SQL.Parser.SqlExprParser(filter.FilterParameter.FilterString);
                var filtr = parser.expr();
                strSql += " AND " + filtr.toString().Replace("{", "{{").Replace("}", "}}");
            }

            //组织
            var orgIds = filter.FilterParameter.CustomFilter["FOrgId"];
            if (orgIds != null)
            {
                string strOrgIds = Convert.ToString(orgIds);
                if (strOrgIds != "")
                {
                    // Parts are trimmed and only numeric ones kept; for example "1, 2,x" becomes
                    // "1,2", and input with no numeric part gives "IN (0)", which matches no
                    // organization.
                    string safeOrgIds = string.Join(",", strOrgIds.Split(',').Select(x => x.Trim()).Where(x => { long value; return long.TryParse(x, out value); }));
                    whereStr += " AND FOrgId in (" + (safeOrgIds == "" ? "0" : safeOrgIds) + ") ";
                }
            }

            //角色
            var roleFrom = filter.FilterParameter.CustomFilter["FRoleIdFrom"] as DynamicObject;
            // Role numbers are compared as strings; single quotes are doubled, so O'R becomes O''R
            // inside the literal.
            if (roleFrom != null && roleFrom.ToString() != "")
            {
                string strNumber = Convert.ToString(roleFrom["FNumber"]);
                whereStr += " AND FRoleNumber>='" + strNumber.Replace("'", "''") + "'";
            }
            var roleTo = filter.FilterParameter.CustomFilter["FRoleIdTo"] as DynamicObject;
            if (roleTo != null && roleTo.ToString() != "")
            {
                string strNumber = Convert.ToString(roleTo["FNumber"]);
                whereStr += " AND FRoleNumber<='" + strNumber.Replace("'", "''") + "'";
            }

            //有效状态
            var useStaus = filter.FilterParameter.CustomFilter["FUserStatus"];
            if (useStaus != null)
            {
                // Only a false value adds the condition; true or a missing value keeps users of
                // every status.
                if (!Convert.ToBoolean(useStaus))
                {
                    // The compared text comes from a resource string, so it must equal the normal
                    // label written by the CASE expression to match any rows.
                    whereStr = whereStr + ResManager.LoadKDString(" AND FUserStatus =N'正常' ", "002006030021108", SubSystemType.BOS);
                }
            }
            //完整查询
            strSql += whereStr.Replace("{", "{{").Replace("}", "}}") + orderStr;
            //加序号
            KSQL_SEQ = string.Format("ROW_NUMBER() OVER({0}) FIDENTITYID", orderStr);

            // The user's LCID fills both FLocaleID comparisons.
            string strPageSql = string.Format(strSql, KSQL_SEQ, tableName, this.Context.UserLocale.LCID);
            DBUtils.Execute(this.Context, strPageSql);
            // The base runs after the temp table has been filled.
            base.BuilderReportSqlAndTempTable(filter, tableName);
        }

        /// <summary>
        /// 排序串只能由列名及可选的ASC/DESC组成
        /// </summary>
        private static bool IsValidSortString(string sortString)
        {
            // For example "FUserName DESC, FOrgID" passes, while "FUserName," fails because its
            // empty second item has no parts.
            foreach (string item in sortString.Split(','))
            {
                string[] parts = item.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                // Each item must be one column name, dots allowed, plus at most one word;
                // "FUserName DESC NULLS" fails with three parts.
                if (parts.Length == 0 || parts.Length > 2 || !Regex.IsMatch(parts[0], @"^[A-Za-z_][A-Za-z0-9_.]*$"))
                {
                    return false;
                }
                // The optional second word must be ASC or DESC in any letter case.
                if (parts.Length == 2
                    && !parts[1].Equals("ASC", StringComparison.OrdinalIgnoreCase)
                    && !parts[1].Equals("DESC", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
