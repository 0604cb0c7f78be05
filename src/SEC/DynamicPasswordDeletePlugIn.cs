/*
 * Registers DynamicPasswordValidator on the bill head for this operation, so any card whose
 * binding status is "B" in the database is reported with a fatal error.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;

namespace Kingdee.BOS.App.ServicePlugIn.SEC
{
    /// <summary>
    /// 动态密码卡删除插件
    /// </summary>
    public class DynamicPasswordDeletePlugIn : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// 添加操作校验器
        /// </summary>
        /// <param name="e"></param>
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            // 实体标识
            var validator = new DynamicPasswordValidator
            {
                EntityKey = "FBillHead"
            };
            // The validator is added before the base call.
            e.Validators.Add(validator);
            base.OnAddValidators(e);
        }
    }
}
