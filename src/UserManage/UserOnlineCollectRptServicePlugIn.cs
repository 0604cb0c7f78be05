/*
 * Builds the per-user online time summary report by running one SELECT INTO that fills the
 * report's temp table. TimeFilter turns the optional start and end times into a WHERE clause,
 * which is placed in both subqueries over T_BAS_USERONLINEDETAIL. The user's filter and sort
 * strings are applied outside, to the computed result, and the same ordering numbers the rows.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.ServicePlugIn.UserManage
{   
    [Description("用户在线时长汇总表服务插件")]
    public class UserOnlineCollectRptServicePlugIn : SysReportBaseService
    {
        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            string orderStr = string.Empty;
            string whereStr = string.Empty;

            string timeFilter = TimeFilter(filter.FilterParameter);
            // Detail rows are summed per user and day, then per user: for example, 3 days
            // totalling 6 give an average of 2.00, and 9 detail rows give 9 logins and 3.00 logins
            // per day; +0.0 keeps that division decimal.
            string KSQL_SOURCE = string.Format(@"SELECT T.FUSERID,isnull(USR.FNAME,USR.FUSERACCOUNT) FUSERNAME,T.FONLINEDAY, Convert(decimal(10,2),T.FTOTLEDURATION) FTOTLEDURATION , Convert(decimal(10,2),T.FAVERAGEDURATION) FAVERAGEDURATION,FTOTLELOGINCNT,Convert(decimal(10,2),(T1.FTOTLELOGINCNT+0.0)/T.FONLINEDAY)  AS FAVERAGELOGINCOUNT ,USR.FAPPGROUP AS FAPPGROUPS ,
                                             case when grop.FNUMBER  is null then N'' else CONCAT(grop.FNUMBER,CONCAT('(',CONCAT( gropl.FNAME,')'))) end  as  FPRIMARYGROUP
                                             ,USR.FFORBIDSTATUS as FIsForbidden FROM (
                                            SELECT FUSERID,COUNT(FDATE) FONLINEDAY, SUM(USERONLINE) FTOTLEDURATION, SUM(USERONLINE)/COUNT(FDATE) FAVERAGEDURATION  FROM (  SELECT FUSERID  ,FDATE, SUM(FCONTINUEDURATION) USERONLINE,COUNT(FDATE) COT  FROM T_BAS_USERONLINEDETAIL 
                                               {0}
                                               GROUP BY FUSERID,FDATE
                                               )  T GROUP BY FUSERID ) T
                                               LEFT JOIN ( 
                                               SELECT COUNT(*) AS FTOTLELOGINCNT, FUSERID FROM T_BAS_USERONLINEDETAIL
                                                {0}
                                                GROUP BY FUSERID ) T1 ON T.FUSERID=T1.FUSERID
	                                            inner JOIN T_SEC_USER USR ON USR.FUSERID=T.FUSERID
                                                left join  T_SEC_USERGROUP grop on grop.FID=USR.FPRIMARYGROUP
                                                left join  T_SEC_USERGROUP_L gropl on gropl.FID=usr.FPRIMARYGROUP and gropl.FLOCALEID={1}", timeFilter, 
                                                this.Context.UserLocale.LCID);

            //过滤条件
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(filter.FilterParameter.FilterString))
            {
                // The filter goes on the outer t_res query, so it works on the computed report
                // columns rather than on the detail table.
                whereStr = whereStr + " where " + filter.FilterParameter.FilterString;
            }

            //排序条件
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(filter.FilterParameter.SortString))
            {
                orderStr = orderStr + " order by " + filter.FilterParameter.SortString;
            }
            else
            {
                // Without a user sort, the most online days come first, with ties broken by
                // descending user id.
                orderStr = " order by FONLINEDAY desc, FUserId desc";
            }

            // The row number uses the same ordering as the query, so FIDENTITYID follows the
            // displayed order.
            KSQL_SEQ = string.Format(" ROW_NUMBER() OVER({0}) FIDENTITYID ", orderStr);

            // SELECT INTO creates the table named tableName directly from the computed result.
            string sql = string.Format(" select FUSERID,FUserName, FONLINEDAY, FTOTLEDURATION,FAVERAGEDURATION,FTOTLELOGINCNT, FAVERAGELOGINCOUNT,FAppGroups, FPRIMARYGROUP,FIsForbidden,  {0} into {1} from ({2}) t_res {3} {4}", KSQL_SEQ, tableName, KSQL_SOURCE, whereStr, orderStr);

            DBUtils.Execute(this.Context, sql);
            // The base call runs only after the temp table has been filled.
            base.BuilderReportSqlAndTempTable(filter, tableName);
        }


        public string TimeFilter(FilterParameter _filterParameter) 
        {
            // Starting with "1=1" lets each time condition be appended with " and", whether or not
            // a filter is present.
            string sqlStr = " where 1=1 ";
            

            if (_filterParameter.CustomFilter != null &&
               DynamicObjectUtils.Contains(_filterParameter.CustomFilter, "FStartTime"))
            {
                // Both time bounds are strict, so logins exactly at the start or end time are
                // excluded.
                sqlStr += string.Format(" and FLOGINTIME > to_date('{0}' , 'yyyy-mm-dd hh24:mi:ss')",
                   FormatFilterTime(_filterParameter.CustomFilter["FStartTime"]));
            }

            if (_filterParameter.CustomFilter != null &&
              DynamicObjectUtils.Contains(_filterParameter.CustomFilter, "FEndTime"))
            {
                sqlStr += string.Format(" and FLOGINTIME < to_date('{0}' , 'yyyy-mm-dd hh24:mi:ss')",
                   FormatFilterTime(_filterParameter.CustomFilter["FEndTime"]));
            }

            return sqlStr;
        }

        private static string FormatFilterTime(object value)
        {
            DateTime time;
            // Accepts either a DateTime or a string that DateTime.TryParse can read; anything else
            // gives an empty string.
            if (value is DateTime)
            {
                time = (DateTime)value;
            }
            else if (!DateTime.TryParse(ObjectUtils.GetString(value), out time))
            {
                return string.Empty;
            }
            // The invariant culture keeps the text in the fixed pattern that the to_date mask
            // expects, whatever the server culture is.
            return time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
