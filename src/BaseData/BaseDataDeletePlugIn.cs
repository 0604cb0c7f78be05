/*
 * A delete operation plugin that reads the form's element type into a local variable and then
 * defers to the base method.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.ServicePlugIn.BaseData
{
    public class BaseDataDeletePlugIn : Kingdee.BOS.Core.DynamicForm.PlugIn.AbstractOperationServicePlugIn
    {
        public override void BeginOperationTransaction(BeginOperationTransactionArgs e)
        {
            // The value is read before the base call.
            var ele = this.BusinessInfo.GetForm().ElementType;
            base.BeginOperationTransaction(e);
        }

    }
}
