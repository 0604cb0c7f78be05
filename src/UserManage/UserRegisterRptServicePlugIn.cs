/*
 * Builds the user registration report as a single statement. The statement copies every user with
 * FUSERID above 16394, left-joined to its passport activation row, into the given table with a
 * FIDENTITYID row-number column. The report's sort string becomes one ORDER BY, used both inside
 * ROW_NUMBER() OVER and at the end. The filter string is parsed and appended as an extra AND
 * condition. The base class method runs only after the table has been filled.
 */
namespace Kingdee.BOS.App.ServicePlugIn.UserManage
{
    using Kingdee.BOS.App.Data;
    using Kingdee.BOS.Contracts.Report;
    using Kingdee.BOS.Core.Report;
    using Kingdee.BOS.Util;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    public class UserRegisterRptServicePlugIn : SysReportBaseService
    {
        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            string orderBy = "";
            string format = string.Empty;
            string filterSql = string.Empty;
            // FISREGISTER is '1' when an activation date exists and '0' otherwise, including users
            // with no matching passport row; {0} receives the row-number expression and {1} the
            // table name.
            format = "select *,{0} into {1} from  (SELECT usr.FUSERID, usr.FNAME,usr.FFORBIDSTATUS, por.FPASSPORTID, por.FACTIVATEDATE, CASE  WHEN (por.FACTIVATEDATE IS NULL) THEN '0' ELSE '1' END FISREGISTER FROM t_sec_user usr \r\n                            LEFT OUTER JOIN T_SEC_USERPASSPORTACTIVATE por ON usr.FKDPASSPORTID = por.FPASSPORTID ) usrInfo Where FUSERID>16394 ";
            // These three database types use a CREATE TABLE ... AS SELECT form instead of SELECT
            // ... INTO, with the same query body.
            if (((base.Context.DatabaseType == DatabaseType.Oracle) || (base.Context.DatabaseType == DatabaseType.HIGHTGO)) || (base.Context.DatabaseType == DatabaseType.KINGBASE))
            {
                format = "/*dialect*/create table {1} NOLOGGING as select usrInfo.*,{0} from  (SELECT usr.FUSERID, usr.FNAME,usr.FFORBIDSTATUS, por.FPASSPORTID, por.FACTIVATEDATE, CASE  WHEN (por.FACTIVATEDATE IS NULL) THEN '0' ELSE '1' END FISREGISTER FROM t_sec_user usr \r\n                            LEFT OUTER JOIN T_SEC_USERPASSPORTACTIVATE por ON usr.FKDPASSPORTID = por.FPASSPORTID ) usrInfo Where FUSERID>16394 ";
            }
            if (!StringUtils.IsEmpty(filter.FilterParameter.SortString))
            {
                // When FUSERID is already a sort field it is moved to the front, so "FNAME
                // asc,FUSERID desc" becomes "FUSERID desc,FNAME asc"; only the first entry
                // containing FUSERID is kept.
                if (filter.FilterParameter.SortString.Contains("FUSERID"))
                {
                    string[] source = filter.FilterParameter.SortString.Split(new char[] { ',' });
                    IEnumerable<string> strings = from p in source
                        where !p.Contains("FUSERID")
                        select p;
                    string sortFields = string.Join(",", strings);
                    if (sortFields.Length > 0)
                    {
                        sortFields = string.Format("{0},{1}", source.Where<string>(p => p.Contains("FUSERID")).FirstOrDefault<string>(), sortFields);
                    }
                    else
                    {
                        sortFields = source.Where<string>(p => p.Contains("FUSERID")).FirstOrDefault<string>();
                    }
                    orderBy = " order by " + sortFields;
                }
                else
                {
                    // Otherwise FUSERID desc is appended as a tie-breaker, so "FNAME asc" gives "
                    // order by FNAME asc, FUSERID desc".
                    orderBy = string.Format(" order by {0}, FUSERID desc", filter.FilterParameter.SortString);
                }
            }
            else
            {
                orderBy = " order by FUserId desc";
            }
            if (!StringUtils.IsEmpty(filter.FilterParameter.FilterString))
            {
                Kingdee.BOS.SQL.Parser.SqlExprParser parser = new Kingdee.BOS.SQL.Parser.SqlExprParser(filter.FilterParameter.FilterString);
                Kingdee.BOS.SQL.Dom.Expr.SqlExpr expr = parser.expr();
                // The filter text is parsed and rendered again, then joined with AND because the
                // statement already ends in a WHERE clause.
                filterSql = string.Format(" and {0} ", expr.toString());
            }
            KSQL_SEQ = string.Format("ROW_NUMBER() OVER({0}) FIDENTITYID", orderBy);
            string cmd = (string.Format(format, KSQL_SEQ, tableName) + filterSql) + orderBy;
            DBUtils.Execute(base.Context, cmd);
            base.BuilderReportSqlAndTempTable(filter, tableName);
        }
    }
}
