/*
 * After the transaction ends, reads Id and Password from the first data entity only and loads the
 * stored card record through IDynamicPasswordCardService. It puts the entered password on that
 * record and passes it to IAuthService.SyncDynamicPasswordTime. The result's Success decides
 * OperationResult.IsSuccess, and on failure its Message becomes FuncResult. A null or empty entity
 * array throws ArgumentNullException before any service is called.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.ServicePlugIn.SEC
{
    /// <summary>
    /// 操作服务插件-动态密码卡-同步时间保存服务
    /// </summary>
    public class DynamicPasswordSyncTimeSavePlugIn : AbstractOperationServicePlugIn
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

            // 动态密码卡标识
            var cardId = int.Parse(e.DataEntitys[0]["Id"].ToString());

            // 密码
            var password = e.DataEntitys[0]["Password"].ToString();

            var dynamicPasswordService = ServiceHelper.GetService<IDynamicPasswordCardService>();

            // 原有动态密码实体
            var oldDynamicPasswordInfo = dynamicPasswordService.GetDynamicPasswordInfo(this.Context, cardId);
            // Only the password comes from the form; every other field sent to the sync call comes
            // from the stored record.
            oldDynamicPasswordInfo.Password = password;
            var authService = ServiceHelper.GetService<IAuthService>();
            var result = authService.SyncDynamicPasswordTime(this.Context, oldDynamicPasswordInfo);
            if (result.Success == true)
            {
                OperationResult.IsSuccess = true;
            }
            else
            {
                // The sync service's message is what the caller sees as the function result.
                OperationResult.IsSuccess = false;
                OperationResult.FuncResult = result.Message;
            }
            base.EndOperationTransaction(e);
        }
    }
}
