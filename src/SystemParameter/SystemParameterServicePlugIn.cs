/*
 * Overrides BeforeVerify, Verify, BeforeSave, SaveBillFailed and AfterSave only to call the base
 * implementation. The system-parameter flow therefore behaves exactly as in
 * AbstractSystemParameterServicePlugIn, and each override is the point where handling for that
 * stage can be added around the base call.
 */
using Kingdee.BOS.Core.SystemParameter.PlugIn;
using Kingdee.BOS.Core.SystemParameter.PlugIn.Args;

namespace Kingdee.BOS.App.ServicePlugIn.SystemParameter
{
    /// <summary>
    /// 更改系统参数的界面即可获取相应其他功能插件的业务方法
    /// </summary>
    public class SystemParameterServicePlugIn : AbstractSystemParameterServicePlugIn
    {
        /// <summary>
        /// 在检查前触发，用于唤起业务表单进行用户录入处理，如果录入失败，则返回错误信息（中断检查）；
        /// 如果录入成功，则将录入后的业务表单ID返回，由平台根据此业务表单，补充其他参数进行最后的检查
        /// </summary>
        /// <param name="e"></param>
        public override void BeforeVerify(BeforeVerifyEventArgs e)
        {
            base.BeforeVerify(e);
        }

        /// <summary>
        /// 业务类平台自定义的检查逻辑后，如果检测到检查失败，则通知子插件中断检查
        /// </summary>
        /// <param name="e"></param>
        public override void Verify(VerifyEventArgs e)
        {
            base.Verify(e);
        }

        /// <summary>
        /// 保存前，场景变化通知
        /// </summary>
        /// <param name="e"></param>
        public override void BeforeSave(BeforeSaveEventArgs e)
        {
            base.BeforeSave(e);
        }

        /// <summary>
        /// Unlike its neighbours it has no summary, but it likewise adds nothing to the base call.
        /// </summary>
        public override void SaveBillFailed(SaveBillFailedEventArgs e)
        {
            base.SaveBillFailed(e);
        }

        /// <summary>
        /// 保存后，场景变化通知
        /// </summary>
        /// <param name="e"></param>
        public override void AfterSave(AfterSaveEventArgs e)
        {
            base.AfterSave(e);
        }
    }
}
