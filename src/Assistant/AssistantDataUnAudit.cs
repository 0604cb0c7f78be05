/*
 * Registers AssistantDataRefValidator for the assistant data unaudit operation.
 */
using System.ComponentModel;
using Kingdee.BOS.App.Core.Validation;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Validation;

namespace Kingdee.BOS.App.ServicePlugIn.Assistant
{
    /// <summary>
    /// 辅助资料反审核插件
    /// </summary>
    [Description("辅助资料反审核插件")]
    public class AssistantDataUnAudit : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// 添加服务端校验器
        /// </summary>
        /// <param name="e"></param>
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            base.OnAddValidators(e);
            // The reference validator is added after the base validators.
            e.Validators.Add(new AssistantDataRefValidator());
        }
    }
}
