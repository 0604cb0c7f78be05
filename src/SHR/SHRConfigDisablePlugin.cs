/*
 * An operation service plugin whose only override passes EndOperationTransaction to the base class
 * and adds no behaviour of its own.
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
    [Description("SHR配置停用插件")]
    public class SHRConfigDisablePlugin : AbstractOperationServicePlugIn
    {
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
