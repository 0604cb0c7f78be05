/*
 * Builds a per-user report of the basic-data records of one business object. The custom filter
 * supplies the user, the business object and the use organization. BuildCustomFilterList stores
 * these in instance fields and returns WHERE fragments, so it must run before CheckAuthPermission
 * and GetSelectSql, which read those fields. If the function permission check fails, a view with
 * the report's columns and no rows is created. Otherwise a strategy object chosen by the object id
 * supplies inner SQL, which is wrapped with user and organization names, filtered, numbered with
 * ROW_NUMBER and selected INTO the temp table. Errors are logged with the context and rethrown.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;

namespace Kingdee.BOS.App.ServicePlugIn.Permission
{
    /// <summary>
    /// 用户基础资料权限报表服务插件
    /// </summary>
    [Description("用户基础资料权限报表服务插件")]
    public class UserDatabasePermissionRptServicePlugIn : SysReportBaseService
    {
        /// <summary>
        /// 当前用户
        /// </summary>
        private long userid = -1;

        /// <summary>
        /// 当前操作对象
        /// </summary>
        private string objectId = string.Empty;

        /// <summary>
        /// 当前用户所属组织
        /// </summary>
        private long orgId = 0;

        /// <summary>
        /// 当前查询用户字段
        /// </summary>
        private const string FUSER = "FUSERID_Id";

        /// <summary>
        /// 当前查看类型字段
        /// </summary>
        private const string FOBJECTTYPE = "FOBJECTID_Id";

        /// <summary>
        /// 当前用户组织字段
        /// </summary>
        private const string FUSEORG = "FUSEORG_Id";

        #region 报表构建方法

        /// <summary>
        /// 生成报表语句
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="tableName">物理临时表名</param>
        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            try
            {
                this.ReportProperty.TempTableType = BOSEnums.Enu_TempTableType.PhysicsTable;

                // This call fills userid, orgId and objectId. When there is no custom filter, the
                // fields keep their initial values: userid -1, objectId empty, orgId 0.
                List<string> strFilters = BuildCustomFilterList(filter);

                // The check runs against the queried user and object taken from the filter, not
                // the logged-in user.
                if (!CheckAuthPermission())
                {
                    // The view has the same column names as the real result, but WHERE 1>1 makes
                    // it empty. FIDENTITYID is the constant 1.
                    string sql = string.Format("CREATE VIEW  {0} AS SELECT T.*,1  FIDENTITYID FROM \r\n                                            (\r\n                                          SELECT ' ' AS FUSERNAME ,' ' as FNAME,' 'as FNUMBER,\r\n                                            ' 'as FDOCUMENTSTATUS,' 'as FFORBIDSTATUS,' 'as FCREATEORGID,' 'as FUSEORGID,' '  AS FUSEORGNAME,\r\n                                            ' ' AS FCREATEORGNAME,' ' FAPPROVERID,' ' AS FAPPROVERNAME ,' ' FAPPROVEDATE ,' ' FPERMMISSIONSOURCE  from T_SEC_USER\r\n                                            ) T WHERE  1>1 ", tableName);
                    DBUtils.Execute(Context, sql);

                }
                else
                {
                    // SELECT ... INTO creates and fills the physical table in one statement, and
                    // the strategy's parameters are passed along with it.
                    SqlObject sqlObject = CreateTemplabeTableSql(filter, tableName, strFilters);
                    DBUtils.Execute(Context, sqlObject.Sql, sqlObject.Param);
                }
                base.BuilderReportSqlAndTempTable(filter, tableName);
            }
            catch (Exception ex)
            {
                // The error is logged with the context, and the bare throw rethrows it with its
                // original stack trace.
                LoggerWithContext.Error(Context, "BOS UserDatabasePermissionRptServicePlugIn", ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// 构建临时表SQL
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="tableName">临时表名称</param>
        /// <param name="strFilters">筛选条件</param>
        private SqlObject CreateTemplabeTableSql(IRptParams filter, string tableName, List<string> strFilters)
        {
            List<SqlParam> param = new List<SqlParam>();
            StringBuilder builder = new StringBuilder();
            SqlObject selectSql = GetSelectSql();
            builder.Append(selectSql.Sql);
            // The strategy's parameters are collected so the final statement can bind them.
            ListUtils.AddSqlParams(param, selectSql.Param);
            // Each condition is appended with AND to the wrapper's trailing "where 1=1". For
            // example, use org 100 with the user and object keys present gives " AND  FUSEORGID =
            // 100 ". If a key is missing, an always-false term empties the result.
            string filterString = JoinFilterString(strFilters);
            if (!StringUtils.IsEmpty(filterString))
            {
                builder.AppendLine();
                builder.AppendFormat(" AND {0} ", filterString);
            }

            string sortString = string.Empty;

            if (filter.FilterParameter.SortString.Length > 0)
            {
                sortString = filter.FilterParameter.SortString;
            }
            else
            {
                sortString = " FNUMBER ,FUSEORGID";
            }
            // FNUMBER is always appended as a tie-breaker. A user sort of "FNAME" becomes
            // "FNAME,FNUMBER", and the default becomes " FNUMBER ,FUSEORGID,FNUMBER".
            sortString += ",FNUMBER";
            // The report's general filter string is applied to the outer alias T, so it can refer
            // to any output column.
            var strFilter = BuildParameterFilter(filter);
            strFilter = !StringUtils.IsEmpty(strFilter) ? " AND " + strFilter : string.Empty;
            KSQL_SEQ = string.Format("ROW_NUMBER() OVER(ORDER BY {0}) FIDENTITYID", sortString);
            string innerSql = builder.ToString();
            // Placeholders: {0} is the target table, {1} the row-number column, {2} the filtered
            // inner SQL, and {3} the extra filter with its leading AND.
            string sql = "SELECT T.*,{1} INTO {0} FROM \r\n                                            (\r\n                                            {2}\r\n                                            ) T WHERE 1=1 {3} ";
            sql = string.Format(sql, tableName, KSQL_SEQ, innerSql, strFilter);
            return new SqlObject(sql, param);
        }

        /// <summary>
        /// 构建查询该用户关于的业务对象组合的SQL
        /// </summary>
        /// <returns></returns>
        private SqlObject GetSelectSql()
        {
            ComFactory objectComFactory = ComFactory.GetInstance();
            // The factory picks the strategy by object id. Its fields are assigned before
            // Operation is called, which returns the inner SQL and its parameters.
            BaseDataStrategy basedata = objectComFactory.GetComObj(objectId);
            basedata.objectId = objectId;
            basedata.orgId = orgId;
            basedata.userId = userid;
            SqlObject innerSql = basedata.Operation(Context);
            // User and approver names come from T_SEC_USER, and organization names from the
            // localized table for the user's LCID. The left joins keep records whose ids have no
            // match. The trailing "where 1=1" lets CreateTemplabeTableSql append conditions with
            // AND.
            string selectSql = string.Format("select * from ( SELECT USR.FNAME AS FUSERNAME ,T.FNAME,T.FNUMBER,T.FDOCUMENTSTATUS,T.FFORBIDSTATUS,T.FCREATEORGID,T.FUSEORGID,USEORG.FNAME AS FUSEORGNAME,CREATORG.FNAME AS FCREATEORGNAME,T.FAPPROVERID,APPUSR.FNAME AS FAPPROVERNAME ,T.FAPPROVEDATE ,T.FPERMMISSIONSOURCE\r\n                                            FROM (select * from (select TT2.*,row_number() over (partition by fnumber order by FNUMBER asc)  as rn from ({0}) TT2 ) TT1 ) T \r\n\t                                        LEFT JOIN T_SEC_USER USR ON T.FUSERID=USR.FUSERID\r\n\t                                        LEFT JOIN T_SEC_USER APPUSR ON T.FAPPROVERID=APPUSR.FUSERID\r\n\t                                        LEFT JOIN T_ORG_ORGANIZATIONS_L CREATORG ON T.FCREATEORGID=CREATORG.FORGID AND CREATORG.FLOCALEID={1}\r\n\t                                        LEFT JOIN T_ORG_ORGANIZATIONS_L USEORG ON T.FUSEORGID=USEORG.FORGID AND USEORG.FLOCALEID={1}) TTL where 1=1 ", innerSql.Sql, Context.UserLocale.LCID);
            return new SqlObject(selectSql, innerSql.Param);
        }

        /// <summary>
        /// 基础资料和角色关系打开后的过滤条件
        /// </summary>
        private List<string> BuildCustomFilterList(IRptParams filter)
        {
            List<string> strFilters = new List<string>();

            // If any level of the filter is null, no conditions are returned and the fields keep
            // their current values.
            if (filter == null || filter.FilterParameter == null || filter.FilterParameter.CustomFilter == null) //能走到这里，说明用户打开界面时是没有选择过滤条件就关闭的
            {
                return strFilters;
            }

            DynamicObject customObj = filter.FilterParameter.CustomFilter;
            // Each key is checked before it is read, since the filter's entity type may lack any
            // of these fields.
            IDataEntityPropertyCollection properties = customObj.GetDataEntityType().Properties;

            if (properties.ContainsKey(FUSEORG))
            {
                string fuserOrg = GetValue(customObj, FUSEORG);
                // An empty value or "0" means no organization restriction, and orgId stays
                // unchanged. An unparsable value sets orgId to 0, and "FUSEORGID = 0" is still
                // added.
                if (!StringUtils.IsEmpty(fuserOrg) && fuserOrg != "0")
                {
                    long.TryParse(fuserOrg, out orgId);
                    strFilters.Add(string.Format(" FUSEORGID = {0} ", orgId));
                }
            }

            if (properties.ContainsKey(FUSER))
            {
                string fuser = GetValue(customObj, FUSER);
                // A failed parse sets userid to 0, replacing the initial -1.
                long.TryParse(fuser, out userid);
            }
            else
            {
                // If there is no user field, an always-false condition is added, so the report is
                // empty.
                strFilters.Add(" 1 > 1 ");
            }

            if (properties.ContainsKey(FOBJECTTYPE))
            {
                objectId = GetValue(customObj, FOBJECTTYPE);
            }
            else
            {
                // Likewise, a missing object field adds an always-false condition.
                strFilters.Add(" 2>2 ");
            }
            return strFilters;

        }

        /// <summary>
        /// 直接授权组合的集合查询
        /// </summary>
        /// <returns></returns>
        private List<long> DirectAuthParam()
        {
            List<long> combs = new List<long>();
            // The table names are formatted into the text, while the object and user values are
            // bound as parameters.
            string sql = string.Format(@"select FKEYID from {0} a inner join {1} b on a.FITEMID=b.FITEMID
   where a.FOBJECTID=@FOBJECTID and b.FUSERID=@FUSERID", "T_SEC_DBDIRECTAUTH", "T_SEC_DBDIRECTAUTHUSER");

            List<SqlParam> list = new List<SqlParam>();
            list.Add(new SqlParam("@FOBJECTID", KDDbType.AnsiString, objectId));
            list.Add(new SqlParam("@FUSERID", KDDbType.Int64, userid));
            using (IDataReader reader = DBUtils.ExecuteReader(Context, sql, list))
            {
                while (reader.Read())
                {
                    var combId = DBReaderUtils.GetValue<long>(reader, "FKEYID");
                    // Duplicate and non-positive key ids are skipped. Contains scans the list, so
                    // the cost grows with the number of rows times the number of kept ids.
                    if (!combs.Contains(combId) && combId > 0)
                    {
                        combs.Add(combId);
                    }
                }
            }
            return combs;
        }

        /// <summary>
        /// 构建其他过滤条件
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        private string BuildParameterFilter(IRptParams filter)
        {
            if (filter != null && filter.FilterParameter != null)
            {
                // A null FilterString is turned into an empty string, so callers can test it with
                // StringUtils.IsEmpty.
                return filter.FilterParameter.FilterString ?? string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// 生成索引组合SQL
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        protected override string GetIdentityFieldIndexSQL(string tableName)
        {
            // No index statement is produced for the identity field.
            return "";
        }

        private string JoinFilterString(List<string> strFilters)
        {
            if (ListUtils.IsEmpty(strFilters))
            {
                return string.Empty;
            }
            // For example, [" FUSEORGID = 100 ", " 1 > 1 "] joins to " FUSEORGID = 100  AND  1 > 1
            // ".
            return string.Join(" AND ", strFilters);
        }

        private string GetValue(DynamicObject dyObj, string key)
        {
            // A null value becomes an empty string; anything else uses ToString, so a long 100
            // becomes "100".
            var val = dyObj[key];
            if (val == null)
            {
                return string.Empty;
            }
            return val.ToString();
        }

        /// <summary>
        /// 验证权限控制到菜单
        /// </summary>
        private bool CheckAuthPermission()
        {
            BusinessObject main = new BusinessObject
            {
                UserId = userid,
                Id = objectId,
                PermissionControl = 1
            };

            var permissionService = ServiceFactory.GetPermissionService(Context);
            // The function permission is checked against a fixed permission item id, and only
            // Passed is used from the result.
            var permissionResult = permissionService.FuncPermissionAuth(Context, main, "6e44119a58cb4a8e86f6c385e14a17ad");

            return permissionResult.Passed;
        }

        #endregion
    }
}
