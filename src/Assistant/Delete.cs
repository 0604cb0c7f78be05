/*
 * Delete operation plugin for assistant data. It registers the reference validator, and at the
 * start of the transaction it collects the distinct FIDs of entry rows whose FEntryID is among the
 * deleted Ids. It then clears the business-data cache for each of those FIDs, followed by the
 * shared factor combo cache. The shape of the query depends on how many Ids there are.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.App.Core.Validation;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.ServicePlugIn.Assistant
{
    /// <summary>
    /// 辅助资料删除操作服务插件
    /// </summary>
    [Description("辅助资料删除操作服务插件")]
    public class Delete : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// 添加服务端校验器
        /// </summary>
        /// <param name="e"></param>
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            base.OnAddValidators(e);
            e.Validators.Add(new AssistantDataRefValidator());
        }
        /// <summary>
        /// 提交事务
        /// </summary>
        /// <param name="e"></param>
        public override void BeginOperationTransaction(BeginOperationTransactionArgs e)
        {
            var bds = ServiceHelper.GetService<IBusinessDataService>();
            var ids = e.DataEntitys.Select(p => p["Id"].ToString()).ToArray();
            var sql = new StringBuilder();
            var sqlParams = new List<SqlParam>();
            sql.AppendLine("SELECT DISTINCT FID from T_BAS_ASSISTANTDATAENTRY ");
            //SQL参数个数超过限制会抛异常，采用拼接表的模式
            if (ids.Count()<=10)
            {
                var paramNames = ids.Select((id, i) => "@FEntryID" + i).ToArray();
                // With zero Ids the clause becomes in (''), so the SQL is still valid and no
                // parameters are added.
                sql.AppendLine(string.Format("WHERE FEntryID in ({0})", paramNames.Length > 0 ? string.Join(",", paramNames) : "''"));
                for (int i = 0; i < ids.Length; i++)
                {
                    sqlParams.Add(new SqlParam(paramNames[i], DbType.AnsiString, ids[i]));
                }
            }
            else
            {
                sql.AppendLine(string.Format("WHERE EXISTS (SELECT 1 FROM TABLE(fn_StrSplit(@FID, ',',2)) B WHERE B.FID=FEntryID)"));
                sqlParams.Add(new SqlParam("@FID",  DbType.AnsiString, ids));
            }
            // When no parameters were added, which only happens with zero Ids, null is passed
            // instead of an empty array.
            var dyns = DBUtils.ExecuteDynamicObject(this.Context, sql.ToString(),null, null,CommandType.Text, sqlParams.Count>0?sqlParams.ToArray():null);
            foreach (var dyn in dyns)
            {
                bds.ClearCache(this.Context, AssistantData.AssistantDataType, new object[] { dyn["FID"] });
            }
            // This reuses the same static cache clear as AssistantClearCacheServicePlugIn.
            AssistantClearCacheServicePlugIn.ClearFactorInfor(this.Context);
            base.BeginOperationTransaction(e);
        }
    }
}
