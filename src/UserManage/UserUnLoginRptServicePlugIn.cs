/*
 * Fills the report's temp table with each user's latest login and the time elapsed since then. It
 * takes the highest-FID T_BAS_USERLOGINRECORD row per user, joins T_SEC_USER and the primary group
 * with its name in the user's locale, and formats the elapsed minutes as days, hours and minutes.
 * The report's filter and sort are applied to that result, a ROW_NUMBER identity column is added,
 * and the rows are written into tableName. On Oracle this is a translated CREATE TABLE AS
 * statement, and the base method runs last.
 */
using System;

using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Authentication;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Util;
using Kingdee.BOS.SqlExpress;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Resource;
using System.ComponentModel;
using Kingdee.BOS;

namespace Kingdee.BOS.App.ServicePlugIn.UserManage
{
    /// <summary>
    /// 用户未登录情况插件
    /// </summary>
    [Description("用户未登录情况服务插件")]
    public class UserUnLoginRptServicePlugIn : SysReportBaseService
    {
        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            String sortString = String.Empty;
            String filterString = String.Empty;

            // The unit labels are localized and placed into the SQL text as literals {0}, {1} and
            // {2}.
            string T_DAY = ResManager.LoadKDString("天 ", "002006030002668", SubSystemType.BOS, new object[0]);
            string T_HOUR = ResManager.LoadKDString("小时 ", "002006030002671", SubSystemType.BOS, new object[0]);
            string T_MINI = ResManager.LoadKDString("分", "00215142030039599", SubSystemType.BOS, new object[0]);

            // Elapsed minutes are split into whole days, remaining hours and remaining minutes.
            // For 1500 minutes: 1500/1440 = 1 day, 1500%1440 = 60, 60/60 = 1 hour, 1500%60 = 0
            // minutes, giving "1 day 1 hour 0 minutes" in the localized labels.
            String sourceSql = string.Format(
            @"   SELECT T.FUSERID,ISNULL(USR.FNAME,USR.FUSERACCOUNT)  AS FUSERNAME, T.FDATETIME AS FDATE,
                                            CONCAT(CONVERT(varchar(10),  DATEDIFF(MINUTE,T.FDATETIME,GETDATE())/(60*24)) ,
                                            CONCAT('{0}',
                                            CONCAT(CONVERT(varchar(10), DATEDIFF(MINUTE,T.FDATETIME,GETDATE())%(60*24)/60) ,
                                            CONCAT('{1}',
                                            CONCAT(CONVERT(varchar(10), DATEDIFF(MINUTE,T.FDATETIME,GETDATE())%60),'{2}')
                                            ))))
                                            AS FUNLOGINTIME
                                            ,T.FCLIENTTYPE,case when grop.FNUMBER  is null then N'' else CONCAT(grop.FNUMBER,CONCAT('(',CONCAT( gropl.FNAME,')'))) end  as  FPRIMARYGROUP ,USR.FAPPGROUP AS FAPPGROUPS,USR.FFORBIDSTATUS AS FISFORBIDDEN       FROM (
                                            SELECT * FROM T_BAS_USERLOGINRECORD WHERE FID IN (
                                            SELECT MAX(FID) FROM T_BAS_USERLOGINRECORD GROUP BY FUSERID
                                            )) T
                                            inner JOIN T_SEC_USER USR ON USR.FUSERID=T.FUSERID
											left join T_SEC_USERGROUP  grop on grop.FID=usr.FPRIMARYGROUP
											left join  T_SEC_USERGROUP_L gropl on gropl.FID=usr.FPRIMARYGROUP and gropl.FLOCALEID={3} ", T_DAY, T_HOUR, T_MINI, this.Context.UserLocale.LCID);
            // 过滤
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(filter.FilterParameter.FilterString))
            {
                // The filter is applied on the outer select over t_res, so it can use result
                // aliases such as FUserName and FUnLoginTime.
                filterString = filterString + " where " + filter.FilterParameter.FilterString;
            }
            // 排序
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(filter.FilterParameter.SortString))
            {
                sortString = sortString + " order by " + filter.FilterParameter.SortString;
            }
            else
            {
                // Without a user sort, rows are ordered by last login date, then user id
                // descending.
                sortString = " order by FDate , FUserId desc";
            }

            // The identity column uses the same ordering as the outer ORDER BY, so FIDENTITYID
            // numbers rows in display order.
            this.KSQL_SEQ = string.Format(" ROW_NUMBER() OVER({0}) FIDENTITYID ", sortString);

            String final_sql = string.Format(" select FUserId,FUserName, FDate, FUNLOGINTIME,FCLIENTTYPE, FPRIMARYGROUP, FAppGroups, FIsForbidden,  {0} into {1} from ({2}) t_res {3} {4}",
                this.KSQL_SEQ, tableName, sourceSql, filterString, sortString);

            // For the Oracle database types, the SELECT INTO is replaced: the same query without
            // INTO is translated by TransUtil (target 2), then wrapped in a dialect CREATE TABLE
            // ... NOLOGGING AS.
            if (this.Context.DatabaseType == Kingdee.BOS.DatabaseType.Oracle || this.Context.DatabaseType == Kingdee.BOS.DatabaseType.Oracle9 || this.Context.DatabaseType == Kingdee.BOS.DatabaseType.Oracle10)
            {
                String temp_final_sql_mssql = string.Format("select FUserId,FUserName, FDate, FUNLOGINTIME,FCLIENTTYPE, FPRIMARYGROUP, FAppGroups, FIsForbidden, {0}  from ({1}) t_res {2} {3}", this.KSQL_SEQ, sourceSql, filterString, sortString);
                String trans_sql_mssql = Kingdee.BOS.SQL.TransUtil.Translate(temp_final_sql_mssql, 2);
                final_sql = string.Format("/*dialect*/ create table {0} NOLOGGING as {1}", tableName, trans_sql_mssql);
            }

            DBUtils.Execute(this.Context, final_sql);

            // The base call runs only after the temp table exists and is filled.
            base.BuilderReportSqlAndTempTable(filter, tableName);
        }
    }
}
