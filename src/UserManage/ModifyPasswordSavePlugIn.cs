/*
 * After the transaction, takes the first entity's user Id and, if it is positive, reads
 * FNewPassword and FMemo through their field properties. It then calls
 * PasswordPolicyService.SetUserValidDate with "0" as the validity value, as the existing comment
 * describes. A null or empty entity array throws ArgumentNullException, and any entity after the
 * first is ignored.
 */
using Kingdee.BOS.App.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Resource;
using System;

namespace Kingdee.BOS.App.ServicePlugIn.UserManage
{
    /// <summary>
    /// 修改密码 插件
    /// </summary>
    public class ModifyPasswordSavePlugIn : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// 事务完成后处理
        /// </summary>
        /// <param name="e"></param>
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            if (e.DataEntitys == null || e.DataEntitys.Length == 0)
            {
                throw new System.ArgumentNullException(
                        ResManager.LoadKDString("对象为空", "002006030002503", SubSystemType.BOS));
            }

            //修改密码后，把密码有效期字段清空，目前的密码强度效验，每次登录都会效验，如果该用户的密码有效期没有清空，会造成登录不成功提示已过期。
            ResetPasswordValid(e);
            base.EndOperationTransaction(e);
        }

        /// <summary>
        /// 重置密码有效期
        /// </summary>
        /// <param name="e"></param>
        private void ResetPasswordValid(EndOperationTransactionArgs e)
        {
            // Convert.ToInt64 turns a null Id into 0, so a missing or non-positive Id skips the
            // reset silently.
            long userId = Convert.ToInt64(e.DataEntitys[0]["Id"]);
            if (userId > 0)
            {
                //新密码
                Orm.Metadata.DataEntity.DynamicProperty pro_password = this.BusinessInfo.GetField("FNewPassword").DynamicProperty;
                // The as cast gives null when the stored value isn't a string, and that null is
                // passed on as the password.
                string strPassword = pro_password.GetValue(e.DataEntitys[0]) as string;

                //备注
                Orm.Metadata.DataEntity.DynamicProperty pro_memo = this.BusinessInfo.GetField("FMemo").DynamicProperty;
                string strRemark = pro_memo.GetValue(e.DataEntitys[0]) as string;

                //清空密码有效期
                PasswordPolicyService passwordPolicyService = new PasswordPolicyService();
                passwordPolicyService.SetUserValidDate(this.Context, userId, strPassword, "0", strRemark);
            }
        }
    }
}
