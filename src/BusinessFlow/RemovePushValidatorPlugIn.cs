/*
 * Removes every IsPushValidator from the validators added for the operation, so the save or delete
 * no longer checks whether removed rows were pushed downstream.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Validation;
using System.ComponentModel;

namespace Kingdee.BOS.App.ServicePlugIn.BusinessFlow
{
    /// <summary>
    /// 下推被删行检查
    /// </summary>
    [Description("移除保存、删除操作，检查被删行是否下推过的校验器")]
    public class RemovePushValidatorPlugIn : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// 增加校验
        /// </summary>
        /// <param name="e"></param>
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            base.OnAddValidators(e);

            var count = e.Validators.Count;
            // Walks backwards so a removal does not shift the indices still to be visited.
            for (int i = count-1; i >=0; i--)
            {
                var validator = e.Validators[i];
                if (validator is App.Core.Validation.IsPushValidator)
                {
                    e.Validators.Remove(validator);
                }
            }
        }
    }
}
