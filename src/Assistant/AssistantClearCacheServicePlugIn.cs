/*
 * At the start of the operation transaction, this finds the assistant-data rows whose FEntryID
 * matches the selected entities' Ids. It clears the business-data cache for each FID found, and
 * then clears a combo-item cache keyed by area. ClearFactorInfor is static and is also called by
 * the Delete and Save plugins.
 */
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.ServicePlugIn.Assistant
{
    /// <summary>
    /// 更新辅助资料缓存操作服务插件
    /// </summary>
    [Description("更新辅助资料缓存操作服务插件")]
    public class AssistantClearCacheServicePlugIn : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// 交易操作
        /// </summary>
        /// <param name="e"></param>
        public override void BeginOperationTransaction(BeginOperationTransactionArgs e)
        {
            var bds = ServiceHelper.GetService<IBusinessDataService>();
            // Each entity's Id is turned into a string, and the whole set is passed as a single
            // parameter value.
            var ids = e.DataEntitys.Select(p => p["Id"].ToString());
            var sql = new StringBuilder();
            sql.AppendLine("SELECT FID from T_BAS_ASSISTANTDATAENTRY ");
            // A row matches when its FEntryID appears in the set that fn_StrSplit returns for the
            // @FID parameter with a comma separator.
            sql.AppendLine("WHERE EXISTS (SELECT 1 FROM TABLE(fn_StrSplit(@FID, ',',2)) B WHERE B.FID=FEntryID)");
            var sqlParams = new SqlParam[] { new SqlParam("@FID", DbType.AnsiString, ids.ToArray()) };
            var dyns = DBUtils.ExecuteDynamicObject(this.Context, sql.ToString(), null, null, CommandType.Text, sqlParams);
            foreach (var dyn in dyns)
            {
                // The query has no DISTINCT, so an FID that owns several matching entries is
                // cleared once for each entry.
                bds.ClearCache(this.Context, AssistantData.AssistantDataType, new object[] { dyn["FID"] });
            }
            ClearFactorInfor(this.Context);
            base.BeginOperationTransaction(e);
        }

        public static void ClearFactorInfor(Context ctx)
        {
            //  清除统一维度组合属性的组合页面
            var key = string.Format("{0}.GetFactorInfor.SetComboItems", ctx.GetAreaCacheKey());
            CacheUtil.ClearCache(ctx.DBId, "GL.SetFactorInforItems",key);
        }
    }
}
