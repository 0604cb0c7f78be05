/*
 * Save operation plug-in that registers AllocateCycleIntervalTimeValidator on the header entity,
 * so saving a minute-based allocation cycle with an interval under 60 minutes fails.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using System.ComponentModel;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.DataEntity;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Log;

namespace Kingdee.BOS.App.ServicePlugIn.Organization
{
    /// <summary>
    ///分配周期保存插件
    /// </summary>
    [Description("分配周期保存插件")]
    public class AllocateCycleSavePlugIn : AbstractOperationServicePlugIn
    {

        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            // The validator reads UNIT and WARNCYCLEDAY from the rows it receives, so it is bound
            // to "FBillHead".
            e.Validators.Add(new AllocateCycleIntervalTimeValidator() { EntityKey = "FBillHead" });
            base.OnAddValidators(e);
        }
    }
}
