/*
 * After a reset-password save commits, reads the new password and memo from the saved entity
 * through freshly loaded form metadata and hands them, with the user id, to
 * PasswordPolicyService.SetUserValidDate. A null or empty entity array throws before any work.
 */
using System;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.ServicePlugIn.UserManage
{
    public class ResetPasswordSavePlugIn : AbstractOperationServicePlugIn
    {
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            if (e.DataEntitys == null || e.DataEntitys.Length == 0)
                throw new ArgumentNullException(ResManager.LoadKDString("对象为空", "002006030002503", SubSystemType.BOS));
            ResetPasswordValid(e);
            base.EndOperationTransaction(e);
        }

        private void ResetPasswordValid(EndOperationTransactionArgs e)
        {
            // Only the first entity is used; an id of 0 or below means nothing is passed on.
            long userId = Convert.ToInt64(e.DataEntitys[0]["Id"]);
            if (userId > 0)
            {
                IMetaDataService metaDataService = ServiceHelper.GetService<IMetaDataService>();
                var metaData =
                    metaDataService.Load(this.Context, this.BusinessInfo.GetForm().Id, true) as
                        FormMetadata;
                // Fields are looked up by key in the form's metadata, and the as-casts give null
                // when the stored value is not a string.
                DynamicProperty pwdField = metaData.BusinessInfo.GetField("FNewPassword").DynamicProperty;
                string newPassword = pwdField.GetValue(e.DataEntitys[0]) as string;
                DynamicProperty memoField = metaData.BusinessInfo.GetField("FMemo").DynamicProperty;
                string memo = memoField.GetValue(e.DataEntitys[0]) as string;
                PasswordPolicyService passwordPolicyService = new PasswordPolicyService();
                passwordPolicyService.SetUserValidDate(this.Context, userId, newPassword, "0",memo);
            }
        }
    }
}
