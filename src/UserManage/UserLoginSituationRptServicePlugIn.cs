/*
 * Builds a per-user, per-day login report into a temp table. Online durations are summed from
 * T_BAS_USERONLINEDETAIL by user, date and app group, then full-outer-joined with
 * T_BAS_USERUSEDMODULES on user and date, so days recorded on only one side still appear, with
 * missing values filled by 0 or empty text. User account, name and forbid status come from
 * T_SEC_USER by left join. Optional filter and sort text are applied on the outer query, along
 * with a row-number column, before the base method runs.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Kingdee.BOS;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.SQL.Dom.Expr;
using Kingdee.BOS.SQL.Parser;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.ServicePlugIn.UserManage
{
    public class UserLoginSituationRptServicePlugIn : SysReportBaseService
    {
        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            string strOrder = string.Empty,
                strFilter = string.Empty;

            // Because app group is part of the grouping key, one user and day can yield several
            // rows, one per app group.
            string join = string.Format(@" select 
                    td.FUserId, 
                    u.FUSERACCOUNT as FUserAccount, 
                    u.FNAME as FUserName, 
                    u.FFORBIDSTATUS as FIsForbidden, 
                    td.FDate, 
                    Convert(decimal(10,2),td.FOnlineDuration) FOnlineDuration , 
                    td.FAppGroups,
                    td.FSubSys as FUsedModules 
                from 
                (
	                select 
		                case when detail.FUserId is not null then detail.FUserId else uum.FUserId end FUserId,
		                case when detail.FDate is not null then detail.FDate else uum.FDate end FDate,
		                case when detail.FOnlineDuration is not null then detail.FOnlineDuration else 0 end FOnlineDuration,
		                case when detail.FAppGroups is not null then detail.FAppGroups else N'' end FAppGroups, 
		                case when uum.FSubSys is not null then uum.FSubSys else '' end FSubSys 
	                from 
	                (
		                select 
			                FUserId, FDate, sum(FCONTINUEDURATION) as FOnlineDuration, FAppGroups
		                from (select FUserId, FDate, FCONTINUEDURATION, FAppGroups from T_BAS_USERONLINEDETAIL ) t
		                group by FUserId, FDate, FAppGroups
	                ) detail 
	                full outer join T_BAS_USERUSEDMODULES uum on detail.FUserId = uum.FUserId and detail.FDate = uum.FDate
                ) td
                left join T_SEC_USER u on td.FUserId = u.FUSERID ");

            // The filter is applied as a WHERE on the outer t_res query, so it refers to output
            // names such as FUserName and FUsedModules.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(filter.FilterParameter.FilterString))
            {
                SqlExprParser parser = new SqlExprParser(filter.FilterParameter.FilterString);
                SqlExpr expr = parser.expr();
                strFilter = strFilter + " where " + expr.toString();
            }

            // 排序
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(filter.FilterParameter.SortString) && IsSortList(filter.FilterParameter.SortString))
            {
                // Caller sorting is used only when IsSortList accepts every item.
                strOrder = strOrder + " order by " + filter.FilterParameter.SortString;
            }
            else
            {
                // Default puts the newest dates first, then higher user ids.
                strOrder = " order by FDate desc, FUserId desc";
            }
            KSQL_SEQ = string.Format(" ROW_NUMBER() OVER({0}) FIDENTITYID ", strOrder);
            // strOrder drives both the row-number column and the final ORDER BY, keeping
            // FIDENTITYID in display order.
            string sqlCmd = string.Format(" select FUserId, FUserAccount, FUserName, FIsForbidden, FDate, FOnlineDuration, FAppGroups, FUsedModules, {0} into {1} from ({2}) t_res {3} {4}", KSQL_SEQ, tableName, join, strFilter, strOrder);

            DBUtils.Execute(this.Context, sqlCmd);
            base.BuilderReportSqlAndTempTable(filter, tableName);
        }

        /// <summary>
        /// Each comma-separated item must be an identifier, dots allowed, optionally followed by
        /// ASC or DESC; otherwise the default order is used.
        /// </summary>
        private static bool IsSortList(string sortString)
        {
            return sortString.Split(',').All(p => Regex.IsMatch(p, @"^\s*[A-Za-z_][A-Za-z0-9_.]*(\s+(ASC|DESC))?\s*$", RegexOptions.IgnoreCase));
        }
    }
}
