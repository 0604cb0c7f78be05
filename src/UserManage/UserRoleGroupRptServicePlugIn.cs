/*
 * Fills the given table with a row for each active user of type '1' with FUSERID above 16394,
 * paired with the organizations the user belongs to. Each row shows the organization, the user,
 * the linked person, the user's role names in that organization, the person's post names there and
 * the application group. Oracle gets a statement that concatenates names with LISTAGG, while other
 * databases get one that uses STUFF with FOR XML PATH. In both, the caller's filter and sort apply
 * to the outer result columns, and the sort also drives the FIDENTITYID row number. The base
 * method runs after the statement executes.
 */
namespace Kingdee.BOS.App.ServicePlugIn.UserManage
{
    using Kingdee.BOS.App.Data;
    using Kingdee.BOS.Contracts.Report;
    using Kingdee.BOS.Core.Report;
    using Kingdee.BOS.Util;
    using System.Linq;

    public class UserRoleGroupRptServicePlugIn : SysReportBaseService
    {
        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            string sql = string.Empty;
            string orderBy = string.Empty;
            string whereSql = string.Empty;
            string cmd = string.Empty;
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(filter.FilterParameter.FilterString))
            {
                // The filter is inserted unchanged after the t_res subquery, so it must name
                // output columns such as FORGNAME or FUSERNAME rather than base-table columns.
                whereSql = whereSql + " where " + filter.FilterParameter.FilterString;
            }
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(filter.FilterParameter.SortString))
            {
                orderBy = orderBy + " order by " + filter.FilterParameter.SortString;
            }
            else
            {
                // With no sort string, rows are numbered and ordered by user name.
                orderBy = " order by  FUSERNAME ";
            }
            KSQL_SEQ = string.Format(" ROW_NUMBER() OVER({0}) FIDENTITYID ", orderBy);
            if (base.Context.DatabaseType == DatabaseType.Oracle)
            {
                // Role names and post names for the same user and organization are joined into one
                // string separated by ';'. The user-organization join is a LEFT JOIN here, so a
                // user with no organization row still yields a row with empty organization data.
                // NVL turns a null FAPPGROUP into a single space, and every localized name join
                // uses the current user's LCID.
                cmd = string.Format("/*dialect*/ WITH SQL_SELECTUSER AS(\r\n                                    SELECT USRORG.FUSERID,USRORG.FORGID,ROLEL.FNAME   FROM    T_SEC_USERORG USRORG \r\n                                          INNER JOIN T_SEC_USERROLEMAP USRROLE ON USRORG.FENTITYID=USRROLE.FENTITYID\r\n                                        INNER JOIN T_SEC_ROLE_L ROLEL ON ROLEL.FROLEID=USRROLE.FROLEID AND ROLEL.FLOCALEID={0}\r\n\t                                      ),\r\n                                        SQLSELECTPERSON AS\r\n\t                                      ( SELECT STAFF.FPERSONID,STAFF.FUSEORGID,POST.FNAME AS FPOSTNAME FROM T_BD_STAFF STAFF  \r\n                                    LEFT JOIN T_ORG_POST_L POST ON POST.FPOSTID=STAFF.FPOSTID AND POST.FLOCALEID={0} )\r\n\r\n                                    SELECT ORGL.FNAME FORGNAME ,USR.FNAME AS FUSERNAME ,EMPL.FNAME AS FPERSONNAME , A1.FROLENAME,B1.FPOSTNAME,NVL(USR.FAPPGROUP,' ') AS FAPPGROUP FROM\r\n                                    (SELECT * FROM  T_SEC_USER WHERE FUSERID>16394 AND  FFORBIDSTATUS='A'  AND FUSERTYPE='1'  )  USR\r\n                                    left JOIN T_SEC_USERORG USRORG ON USR.FUSERID=USRORG.FUSERID\r\n                                    left JOIN  T_BD_PERSON_L EMPL ON EMPL.FPERSONID=USR.FLINKOBJECT AND EMPL.FLOCALEID={0}\r\n                                    left JOIN\r\n                                    (\r\n                                     SELECT FUSERID,FORGID,LISTAGG(TO_CHAR(FNAME),';') WITHIN GROUP(ORDER BY FUSERID,FORGID) AS FROLENAME FROM SQL_SELECTUSER GROUP BY FUSERID,FORGID ) A1 ON USR.FUSERID=A1.FUSERID and USRORG.FORGID=A1.FORGID\r\n                                     left JOIN\r\n                                    T_ORG_ORGANIZATIONS_L ORGL ON ORGL.FORGID=USRORG.FORGID AND ORGL.FLOCALEID={0}\r\n                                     left JOIN (\r\n                                     SELECT  FPERSONID,FUSEORGID,LISTAGG(to_char(FPOSTNAME),';') WITHIN GROUP(ORDER BY  FPERSONID,FUSEORGID) AS FPOSTNAME  FROM SQLSELECTPERSON GROUP BY FPERSONID,FUSEORGID\r\n                                    ) B1 ON USRORG.FORGID=B1.FUSEORGID AND USR.FLINKOBJECT=B1.FPERSONID", base.Context.UserLocale.LCID);
                // The WITH query sits inside the FROM subquery, and the result is created as a new
                // NOLOGGING table.
                sql = string.Format("/*dialect*/ create table {1} NOLOGGING as SELECT FORGNAME,FUSERNAME, FPERSONNAME, FROLENAME,FPOSTNAME,FAPPGROUP,  {0} from ({2}) t_res {3} {4}", KSQL_SEQ, tableName, cmd, whereSql, orderBy);
            }
            else
            {
                // The common table expressions are kept in a separate string because they must
                // precede the whole SELECT ... INTO statement; they are placed first through the
                // {5} slot.
                string withSql = string.Format("WITH SQL_SELECTUSER AS(\r\n                    SELECT USRORG.FUSERID,USRORG.FORGID,ROLEL.FNAME   FROM    T_SEC_USERORG USRORG \r\n                    INNER JOIN T_SEC_USERROLEMAP USRROLE ON USRORG.FENTITYID=USRROLE.FENTITYID\r\n\t                 INNER JOIN T_SEC_ROLE_L ROLEL ON ROLEL.FROLEID=USRROLE.FROLEID AND ROLEL.FLOCALEID={0}) ,\r\n                    SQLSELECTPERSON AS (\r\n\t                SELECT STAFF.FPERSONID,STAFF.FUSEORGID,POST.FNAME AS FPOSTNAME FROM T_BD_STAFF STAFF  \r\n                    left JOIN T_ORG_POST_L POST ON POST.FPOSTID=STAFF.FPOSTID AND POST.FLOCALEID={0} )\r\n                 ", base.Context.UserLocale.LCID);
                // Each STUFF call builds ',name1,name2' with FOR XML PATH('') and removes the
                // first character, leaving comma-separated role or post names. Unlike the Oracle
                // form, the organization join is INNER, so users with no organization row are left
                // out, and FAPPGROUP is returned as stored.
                cmd = string.Format("\r\n                    SELECT ORGL.FNAME FORGNAME ,USR.FNAME AS FUSERNAME ,EMPL.FNAME AS FPERSONNAME , A1.FROLENAME,B1.FPOSTNAME,USR.FAPPGROUP FROM\r\n \t                 (SELECT * FROM  T_SEC_USER WHERE FUSERID>16394 AND  FFORBIDSTATUS='A'  AND FUSERTYPE='1'  )  USR\r\n                      INNER JOIN   T_SEC_USERORG USRORG ON USR.FUSERID=USRORG.FUSERID\r\n                     left JOIN  T_BD_PERSON_L EMPL ON EMPL.FPERSONID=USR.FLINKOBJECT AND EMPL.FLOCALEID={0} \r\n                     left JOIN ( SELECT FUSERID,FORGID, STUFF((SELECT ','+ FNAME FROM SQL_SELECTUSER T WHERE T.FUSERID=T1.FUSERID AND T.FORGID=T1.FORGID FOR XML PATH('')),1,1,'') AS FROLENAME FROM\r\n                                  SQL_SELECTUSER T1 GROUP BY FUSERID,FORGID ) A1 ON USR.FUSERID=A1.FUSERID and USRORG.FORGID=A1.FORGID\r\n                     left JOIN T_ORG_ORGANIZATIONS_L ORGL ON ORGL.FORGID=USRORG.FORGID AND ORGL.FLOCALEID={0}\r\n                     left JOIN ( SELECT FPERSONID,FUSEORGID, STUFF((SELECT ','+ FPOSTNAME FROM SQLSELECTPERSON T WHERE T.FPERSONID=T1.FPERSONID AND T.FUSEORGID=T1.FUSEORGID FOR XML PATH('')),1,1,'') AS FPOSTNAME FROM\r\n                                  SQLSELECTPERSON T1 GROUP BY  FPERSONID,FUSEORGID  ) B1 ON USRORG.FORGID=B1.FUSEORGID AND USR.FLINKOBJECT=B1.FPERSONID", base.Context.UserLocale.LCID);
                // Slot order: {0} row number, {1} table name, {2} main query, {3} filter, {4}
                // order, {5} WITH clause.
                sql = string.Format("/*dialect*/ {5} SELECT FORGNAME,FUSERNAME, FPERSONNAME, FROLENAME,FPOSTNAME,FAPPGROUP,  {0} into {1} from ({2}) t_res {3} {4}", new object[] { KSQL_SEQ, tableName, cmd, whereSql, orderBy, withSql });
            }
            DBUtils.Execute(base.Context, sql);
            base.BuilderReportSqlAndTempTable(filter, tableName);
        }
    }
}
