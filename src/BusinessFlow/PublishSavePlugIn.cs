/*
 * Attaches the publish save checks to the operation: the entry form uniqueness validator, built
 * with this form's BusinessInfo so it can query other publish records, and the date overlap
 * validator, both at header level (FBillHead) so each runs once per record.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Validation;

namespace Kingdee.BOS.App.ServicePlugIn.BusinessFlow
{
    /// <summary>
    /// 业务流程发布保存，插件
    /// </summary>
    public class PublishSavePlugIn : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// 挂载校验器
        /// </summary>
        /// <param name="e"></param>
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            AbstractValidator isExistFormValidator = new IsExistEntryFormValidator(this.BusinessInfo);//验证是否有相同的入口单据类型
            isExistFormValidator.EntityKey = "FBillHead";
            e.Validators.Add(isExistFormValidator);
            AbstractValidator chkValidDateValidator = new CheckValidDateValidator(); //验证 单据 类型相同的数据 在 同一个 流程设计文件 下时  时间不能重叠
            chkValidDateValidator.EntityKey = "FBillHead";
            e.Validators.Add(chkValidDateValidator);
        }
    }
}
