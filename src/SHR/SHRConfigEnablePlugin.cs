/*
 * Before the transaction opens, sets DocumentStatus to "A" on every entity in the operation.
 * FDocumentStatus is first added to the prepared field keys so the property is loaded and can be
 * written. EndOperationTransaction only defers to the base class.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using System.ComponentModel;

namespace Kingdee.BOS.App.ServicePlugIn.SHR
{
    /// <summary>
    /// 操作服务插件-操作服务插件
    /// </summary>
    [Description("SHR配置启用插件")]
    public class SHRConfigEnablePlugin : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// 准备字段回调（如字段key:FTestKey）
        /// 子插件可以通过继承覆盖此方法，添加一些特殊字段的提前准备处理；或者将一些涉及服务端的数据读取必须在此阶段处理
        /// 如相关历史数据的读取并缓存等
        /// </summary>
        /// <param name="e">事件参数</param>
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            // Without this key, the entity may not carry the DocumentStatus property that
            // BeginOperationTransaction assigns.
            e.FieldKeys.Add("FDocumentStatus");
            base.OnPreparePropertys(e);
        }

        /// <summary>
        /// 重写事务开启前的方法
        /// </summary>
        /// <param name="e"></param>
        public override void BeginOperationTransaction(BeginOperationTransactionArgs e)
        {
            // There is no null check here, so a null DataEntitys throws NullReferenceException.
            foreach (DynamicObject dataEntity in e.DataEntitys)
            {
                dataEntity["DocumentStatus"] = "A";
            }
            base.BeginOperationTransaction(e);
        }

        /// <summary>
        /// 重写事务完成后处理的方法
        /// </summary>
        /// <param name="e"></param>
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            base.EndOperationTransaction(e);
        }
    }
}
