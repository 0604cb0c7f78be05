/*
 * When background print tasks are deleted, this removes the detail rows belonging to the tasks'
 * entries.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Util;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.ServicePlugIn.BackgroundPrintTask
{
    /// <summary>
    /// 后台打印任务删除操作服务插件
    /// </summary>
    [System.ComponentModel.Description("后台打印任务删除操作服务插件")]
    public class BackgroundPrintTaskDeletePlugIn : Kingdee.BOS.Core.DynamicForm.PlugIn.AbstractOperationServicePlugIn
    {
        /// <summary>
        /// 交易操作
        /// </summary>
        /// <param name="e"></param>
        public override void BeginOperationTransaction(BeginOperationTransactionArgs e)
        {
            // The base method runs before the delete statement in this override.
            base.BeginOperationTransaction(e);

            List<string> ids = e.DataEntitys.Select(p => p["Id"].ToString()).ToList();
            // An empty selection skips the statement entirely.
            if (ids.Count > 0)
            {
                // Duplicate Ids are removed, and the rest are sent as a single Udt parameter. The
                // generated fragment must expose the alias b that the EXISTS clause uses.
                var fidArray = ids.Distinct().ToArray();
                var strInParameters = StringUtils.GetSqlWithCardinality(fidArray.Length, "@FID");
                string sqlStr = $@"DELETE FROM T_BOS_PRINTTASKDETAIL WHERE FENTRYID IN 
                    (SELECT FENTRYID FROM T_BOS_PRINTTASKENTRY WHERE EXISTS ({strInParameters} WHERE b.FID = T_BOS_PRINTTASKENTRY.FID))";
                DBUtils.Execute(this.Context, sqlStr, new SqlParam("@FID", KDDbType.Udt, fidArray));
            }
        }
    }
}
