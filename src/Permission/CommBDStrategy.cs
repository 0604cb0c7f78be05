/*
 * Builds the SQL for a base-data permission report covering one user and one business object. A
 * config table names the object's main table and the columns to select, and form metadata supplies
 * the primary key. GetRptSql calls DataRuleParm to turn the user's data-rule filter into a key
 * subquery, and DirectAuthParam to read the keys granted to the user directly. DataRuleParm calls
 * GetUserOrg only when orgId is 0. Rows that pass the data rules are tagged '1' in
 * FPERMMISSIONSOURCE, directly granted rows are tagged '0', and the two sets are combined with
 * UNION.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.Objects.Post;
using Kingdee.BOS.Core.Permission.Objects;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Utils;
using Kingdee.BOS.Enums;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Utils;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.ServicePlugIn.Permission
{
    /// <summary>
    /// Every query here is scoped by objectId, userId and orgId, which are not declared in this
    /// class, so they must be set before GetRptSql runs.
    /// </summary>
    public class CommBDStrategy : BaseDataStrategy
    {

        /// <summary>
        /// 取基础资料权限报表的SQL,已经考虑了用户自定义的数据的权限过滤
        /// </summary>
        public override SqlObject GetRptSql(Context ctx)
        {
            string sql = string.Empty;
            // Stays empty unless there are 100 or more directly granted keys, in which case it
            // carries the single structured key parameter.
            List<SqlParam> paramList = new List<SqlParam>();

            #region 先取出当前单据需要的信息
            // These values are kept when the config has no row for objectId: the customer table,
            // its _L language table, and an empty column list.
            string codeStructure = string.Empty;
            String objName = "T_BD_CUSTOMER";
            string objLangName = "T_BD_CUSTOMER_L";
            string SqlConfig = string.Format(@"select FOBJTABLENAME,FFIELDINFO from  {0} where FOBJID=@FOBJID", "T_SEC_BDPEMISSRPTCONFIG");
            using (IDataReader reader = DBUtils.ExecuteReader(ctx,
                SqlConfig,
                new SqlParam("@FOBJID", KDDbType.AnsiString, objectId)))
            {
                // Only the first config row is read. The language table name is always rebuilt
                // from the configured table name, e.g. T_BD_MATERIAL gives T_BD_MATERIAL_L.
                if (reader.Read())
                {
                    objName = DBReaderUtils.GetString(reader, "FOBJTABLENAME");
                    codeStructure = DBReaderUtils.GetString(reader, "FFIELDINFO");
                    objLangName = string.Format("{0}_L", objName);
                }
            }
            #endregion

            // The primary key field joins the main table to its language table and is the column
            // matched against data-rule and direct-grant keys.
            FormMetadata meta = ServiceFactory.GetMetaDataService(ctx).Load(ctx, objectId, true) as FormMetadata;
            string pkValue = meta.BusinessInfo.GetForm().PkFieldName;
            string dataRuleParm = this.DataRuleParm(ctx, meta.BusinessInfo);
            List<long> directAuthParm = this.DirectAuthParam(ctx);

            #region 取权限SQL
            string having = string.Empty;
            // With no data rule, every row of the object passes. Otherwise a row's key must appear
            // in the key list returned by the data-rule query, which is aliased TTLL.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(dataRuleParm))
            {
                having = " 1=1 ";
            }
            else
            {
                having = string.Format("{1}.{0} in ( select {0} from ({2}) TTLL ) ", pkValue, objName, dataRuleParm);
            }

            // Placeholders: {0} the configured columns, {1} and {2} the main and language tables,
            // {3} the key, {4} the caller's locale LCID so that one language row joins per key,
            // {5} the filter, and {6} userId written as a literal FUSERID.
            string rptsql = string.Format(@"select {6} as FUSERID, {0} ,'1' as FPERMMISSIONSOURCE from {1} left join {2} on {1}.{3}={2}.{3}  where {2}.FLOCALEID={4} and  {5}",
                                        codeStructure, objName, objLangName, pkValue, ctx.UserLocale.LCID, having, userId);
            // Without direct grants, the data-rule rows are the whole result and paramList is left
            // empty.
            if (directAuthParm.Count == 0)
            {
                sql = rptsql;
            }
            else
            {
                string sqlDirect = string.Empty;
                // Fewer than 100 keys are inlined as a literal list, e.g. keys 5 and 9 with key
                // FID give "T_BD_CUSTOMER.FID in (5,9)". From 100 keys upward, they are sent as
                // one structured parameter instead.
                if (directAuthParm.Count < 100)
                {
                    string where = string.Format(" {2}.{0} in ({1})", pkValue, string.Join(",", directAuthParm), objName);
                    sqlDirect = string.Format(@"select {6} as FUSERID, {0} ,'0' as FPERMMISSIONSOURCE from {1} left join {2} on {1}.{3}={2}.{3}  where {2}.FLOCALEID={4} and  {5} ",
                                        codeStructure, objName,objLangName,pkValue, ctx.UserLocale.LCID, where, userId);
                }
                else
                {
                    // The random part makes the parameter name unique per call. The WHERE appended
                    // to the cardinality SQL expects each key as column FID under alias B, and
                    // EXISTS matches it against the main table key.
                    String tempSQLName = string.Format("@{2}_{0}_{1}", pkValue, StringUtils.GetRandomString(), objName);
                    String keyIdsSql = StringUtils.GetSqlWithCardinality(directAuthParm.Count, tempSQLName, 1, false);
                    string where = string.Format(" EXISTS (" + keyIdsSql + " WHERE B.FID={1}.{0}) ", pkValue, objName);

                    SqlParam tempParam = new SqlParam(tempSQLName, KDDbType.Structured, directAuthParm);
                    paramList.Add(tempParam);

                    sqlDirect = string.Format(@"select {6} as FUSERID, {0} ,'0' as FPERMMISSIONSOURCE from {1} left join {2} on {1}.{3}={2}.{3}  where {2}.FLOCALEID={4} and  {5} ",
                                        codeStructure, objName, objLangName, pkValue, ctx.UserLocale.LCID, where, userId);
                }
                // UNION drops only rows that are identical in every column. Because the source
                // flag differs ('1' versus '0'), a key reached both by a rule and by a direct
                // grant appears twice, once per source.
                sql = string.Format(" SELECT * FROM ( {0} UNION {1} ) t WHERE 1=1 ", rptsql, sqlDirect);
            }

            #endregion

            SqlObject sqlObject = new SqlObject(sql, paramList);
            return sqlObject;
        }

        /// <summary>
        /// 取单据上的数据过滤
        /// </summary>
        private string DataRuleParm(Context ctx, BusinessInfo businessInfo)
        {
            // Stays empty when the user has no data-rule filter for this object, which GetRptSql
            // reads as no restriction.
            string filterSql = string.Empty;
            Kingdee.BOS.Core.Permission.Objects.DataRuleFilterParamenter paramenter = new DataRuleFilterParamenter(
                this.objectId)
            {
                UserId = userId,
                IsEnabledIsolateOrgIds = true,
                bzIsolateOrgIds = new List<long> { orgId },
                IsLookUp = true,
                ParentFormId = string.Empty,
                IsLoadByRPT = true
            };
            // An orgId of 0 selects no single organization, so isolation widens to every
            // organization the user belongs to, as read by GetUserOrg.
            if (orgId == 0)
            {
                paramenter.bzIsolateOrgIds = this.GetUserOrg(ctx);
            }


            // The rules are evaluated for the report's target user rather than the caller. The
            // copy carries userId and, when found, that user's name, while ctx is still used to
            // fetch services and build SQL.
            var newCtx = ObjectUtils.CreateCopy(ctx) as Context;
            newCtx.UserId = userId;
            ResultInfo<List<UserRoleLink>> resultInfo = ServiceFactory.GetService<IStaffPostAboutService>(ctx).GetUserInfobyUserid(ctx, userId);
            if (resultInfo != null && resultInfo.Successful && resultInfo.Result.Count() > 0)
            {
                newCtx.UserName = resultInfo.Result[0].Username;
            }
            DataRuleFilterObject dataRuleObject = ServiceFactory.GetPermissionService(ctx).LoadDataRuleFilter(newCtx, paramenter);
            // The filter string becomes a list query that selects only the key field. The first
            // SQL the builder returns is the subquery GetRptSql wraps in IN.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(dataRuleObject.FilterString))
            {
                Form form = businessInfo.GetForm();
                string pkFieldName = form.PkFieldName;
                QueryInfo queryInfo = new QueryInfo(businessInfo);
                SqlBuilderParameter parameter = new SqlBuilderParameter();
                parameter.SelectedFieldKeys = new List<string> { pkFieldName };
                parameter.DataRuleFilterString = dataRuleObject.FilterString;
                ListSqlBuilderDirectSQL dsql = new ListSqlBuilderDirectSQL(ctx, queryInfo, parameter);
                dsql.UserTopSearch = false;
                dsql.IsSingleForQuery = false;

                string gottablename = null;
                List<string> result = dsql.BuildSqlForList(ref gottablename);
                filterSql = result[0];
            }
            return filterSql;
        }


        /// <summary>
        /// 取用户的组织
        /// </summary>
        private List<long> GetUserOrg(Context ctx)
        {
            var ret = new List<long>();
            string sql = "select FORGID from T_SEC_USERORG where FUSERID=@FUSERID ";
            var pars = new List<SqlParam>();
            pars.Add(new SqlParam("@FUSERID", KDDbType.Int64, this.userId));
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, pars))
            {
                while (reader.Read())
                {
                    var id = DBReaderUtils.GetValue<long>(reader, "FORGID");
                    // Zero, negative and repeated ids are skipped, so a user with no organization
                    // rows yields an empty list.
                    if (!ret.Contains(id) && id > 0)
                    {
                        ret.Add(id);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// 取直接授权的key数据
        /// </summary>
        private List<long> DirectAuthParam(Context ctx)
        {
            List<long> ret = new List<long>();

            // Grant headers are joined to their user rows on FITEMID, which yields the keys of
            // objectId granted to userId.
            string sql = string.Format(
         @"select FKEYID from {0} a inner join {1} b on a.FITEMID=b.FITEMID
   where a.FOBJECTID=@FOBJECTID and b.FUSERID=@FUSERID", "T_SEC_DBDIRECTAUTH", "T_SEC_DBDIRECTAUTHUSER");

            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(new SqlParam("@FOBJECTID", KDDbType.AnsiString, this.objectId));
            paramList.Add(new SqlParam("@FUSERID", KDDbType.Int64, this.userId));

            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, paramList))
            {
                while (reader.Read())
                {
                    var id = DBReaderUtils.GetValue<long>(reader, "FKEYID");
                    // Duplicates from several grants collapse to one key. The list's Count decides
                    // between the inline list and the structured parameter in GetRptSql.
                    if (!ret.Contains(id) && id > 0)
                    {
                        ret.Add(id);
                    }
                }
            }

            return ret;
        }

    }
}
