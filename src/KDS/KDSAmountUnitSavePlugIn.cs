/*
 * After the save transaction for a report amount unit, clears the KDS_AmountUnit cache entry under
 * the current database id, so values cached before the save are dropped.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Util;
using System.ComponentModel;


namespace Kingdee.BOS.App.ServicePlugIn.KDS
{
    [Description("报表金额单位--保存操作")]
    public class KDSAmountUnitSavePlugIn : AbstractOperationServicePlugIn
    {
        public override void AfterExecuteOperationTransaction(AfterExecuteOperationTransaction e)
        {
            base.AfterExecuteOperationTransaction(e);
            CacheUtil.ClearCache(this.Context.DBId, "KDS_AmountUnit");
        }
    }

   
}
