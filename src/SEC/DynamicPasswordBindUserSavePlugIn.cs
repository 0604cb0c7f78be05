/*
 * Before the save transaction opens, goes through each dynamic password card being saved and
 * updates the bound user through IDynamicPasswordCardService according to the card's binding
 * status. Status "A" clears the card's user reference and, if a nonzero user had been set, updates
 * that user with card id 0. Status "B" updates the user with this card's id. Any other status
 * changes nothing, and the base handler runs after the loop.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.ServicePlugIn.SEC
{
    /// <summary>
    /// 操作服务插件-动态密码卡绑定用户保存服务
    /// </summary>
    public class DynamicPasswordBindUserSavePlugIn : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// 事务开启前事件
        /// </summary>
        /// <param name="e"></param>
        public override void BeginOperationTransaction(BeginOperationTransactionArgs e)
        {
            // A null entity array returns before the loop and also skips the base call.
            if (e.DataEntitys == null) return;
            foreach (DynamicObject dynamicPasswordCard in e.DataEntitys)
            {
                // 动态密码卡Id
                var dynamicPasswordInfoId = dynamicPasswordCard["Id"];

                // 用户Id
                var userId = dynamicPasswordCard["UserId_Id"];

                // 绑定用户状态
                var bindingStatus = dynamicPasswordCard["BindingStatus"] == null ? string.Empty : dynamicPasswordCard["BindingStatus"].ToString();

                if (bindingStatus == "A")
                {
                    // 已解绑：清空用户，更新用户绑定状态失效
                    dynamicPasswordCard["UserId"] = null;
                    // The user id was read into userId before these fields are cleared, so the
                    // user who held the card can still be updated below.
                    dynamicPasswordCard["UserId_Id"] = null;

                    // A card saved as unbound with no user (null or "0") needs no user update.
                    if (userId != null && userId.ToString() != "0")
                    {
                        UpdateUserDynamicPassword(userId, 0);
                    }
                }
                else if (bindingStatus == "B")
                {
                    // 已绑定：更新用户绑定状态生效
                    UpdateUserDynamicPassword(userId, dynamicPasswordInfoId);
                }
            }
            base.BeginOperationTransaction(e);
        }

        /// <summary>
        /// 更新用户动态密码状态
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="dynamicPasswordInfoId"></param>
        private void UpdateUserDynamicPassword(object userId, object dynamicPasswordInfoId)
        {
            var dynamicPasswordService = ServiceHelper.GetService<IDynamicPasswordCardService>();
            // Both values go through ToString and int.Parse, so a null id throws
            // NullReferenceException, non-numeric text throws FormatException, and a value beyond
            // Int32 throws OverflowException; for example, status "B" with no user ends here with
            // an exception.
            dynamicPasswordService.UpdateUserDynamicPassword(this.Context, int.Parse(userId.ToString()), int.Parse(dynamicPasswordInfoId.ToString()));
        }
    }
}
