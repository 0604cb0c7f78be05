/*
 * Builds a report's intermediate temp table through a fixed chain of overridable steps, and then
 * hands over to the base report service. The chain runs in this order: get the parameter
 * collection, validate it, get the SQL from the subclass, run the begin hook, then create and fill
 * the session tables, swap their names into the SQL and execute it, and finally run the end hook.
 * The dictionary returned by CreateSessionTempTable maps each placeholder key to a real table
 * name, and it is passed unchanged to the fill and replace steps. Subclasses must supply
 * CreateTemplateTableSql; every other step defaults to a no-op, an empty result or a pass-through.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core.Report;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.App.ServicePlugIn
{
    /// <summary>
    /// 会话表服务基类
    /// </summary>
    public abstract class AbstractSessionTableReportService : SysReportBaseService
    {
        /// <summary>
        /// 根据报表参数构建查询业务数据的临时表脚本
        /// </summary>
        protected abstract SqlObject CreateTemplateTableSql(IRptParams filter, string tableName, RptBuildSqlParameterCollection rptBuildParameters);
        /// <summary>
        /// 构建取数的sql以及报表的中间临时表
        /// </summary>
        /// <param name="filter">报表参数</param>
        /// <param name="tableName">临时表名</param>
        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            var rptBuildParameters = GetRptBuildSqlParameterCollection(filter, tableName);
            // A false result returns at once, so no SQL is built, no hooks run and the base method
            // is never called.
            if (!ValidateBuildSqlParameter(filter, tableName, rptBuildParameters))
            {
                return;
            }
            var sessionSql = CreateTemplateTableSql(filter, tableName, rptBuildParameters);
            // A null SqlObject means the subclass has nothing to build, so the hooks and the base
            // call are skipped as well.
            if (sessionSql == null)
            {
                return;
            }
            CreateTemplateTableSqlBegin(filter, tableName, rptBuildParameters);

            // Creating, filling and using the session tables all happen inside this one
            // SessionScope block, and the end hook runs only after the scope has been disposed.
            using (new SessionScope())
            {
                // 创建会话表
                var sessionTempTables = CreateSessionTempTable(filter, rptBuildParameters);
                // 设置会话表的数据
                SetSessionTempTableData(filter, rptBuildParameters, sessionTempTables);
                // 建立最终的数据处理表
                var strSql = CreateSqlReplaceSessionTempTable(sessionSql.Sql, rptBuildParameters, sessionTempTables);

                // 生成临时表
                DBUtils.Execute(Context, strSql, sessionSql.Param);
            }
            CreateTemplateTableSqlEnd(filter, tableName, rptBuildParameters);
            // The base call comes last and is reached only when neither early return was taken.
            base.BuilderReportSqlAndTempTable(filter, tableName);
        }

        /// <summary>
        /// 重写获取生成Sql的元数据集合方法。如果程序所需要的生成Sql方法不一致时，可以继承并重写该方法。
        /// </summary>
        protected virtual RptBuildSqlParameterCollection GetRptBuildSqlParameterCollection(IRptParams filter, string tableName)
        {
            // The default collection is new and empty; override this to supply the metadata that
            // validation and the session steps read.
            return new RptBuildSqlParameterCollection();
        }

        /// <summary>
        /// 集合的验证
        /// </summary>
        protected virtual bool ValidateBuildSqlParameter(IRptParams filter, string tableName, RptBuildSqlParameterCollection rptBuildParameters)
        {
            return true;
        }

        /// <summary>
        /// 构建模板表的SQL前处理
        /// </summary>
        protected virtual void CreateTemplateTableSqlBegin(IRptParams filter, string tableName, RptBuildSqlParameterCollection rptBuildParameters)
        {
        }

        /// <summary>
        /// 构建模板表的SQL后处理
        /// </summary>
        protected virtual void CreateTemplateTableSqlEnd(IRptParams filter, string tableName, RptBuildSqlParameterCollection rptBuildParameters)
        {
        }

        /// <summary>
        /// 创建建立会话临时表
        /// </summary>
        protected virtual Dictionary<string, string> CreateSessionTempTable(IRptParams filter, RptBuildSqlParameterCollection rptBuildParameters)
        {
            // The default has no entries, so CreateSqlReplaceSessionTempTable returns the subclass
            // SQL unchanged.
            var sessionTempTables = new Dictionary<string, string>();
            return sessionTempTables;
        }

        /// <summary>
        /// 设置会话表的数据
        /// </summary>
        protected virtual void SetSessionTempTableData(IRptParams filter, RptBuildSqlParameterCollection rptBuildParameters, Dictionary<string, string> sessionTempTables)
        {

        }

        /// <summary>
        /// 将生成表SQL里的会话相关表进行替换
        /// </summary>
        protected virtual string CreateSqlReplaceSessionTempTable(string createTempTableSql, RptBuildSqlParameterCollection rptBuildParameters, Dictionary<string, string> sessionTempTables)
        {
            var strSql = createTempTableSql;
            foreach (var sessionTempTable in sessionTempTables)
            {
                // The interpolated string produces the key wrapped in braces. For example, the
                // pair ("T1", "TMP_A") turns every "{T1}" in the SQL into "TMP_A". Pairs are
                // applied one at a time in dictionary order, and text in braces that matches no
                // key is left as it is.
                strSql = strSql.Replace($"{{{sessionTempTable.Key}}}", sessionTempTable.Value);
            }
            return strSql;
        }
    }
}
