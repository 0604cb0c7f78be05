/*
 * Once the audit operation's transaction has ended, the plug-in sets the message center schedule
 * status to "0" through the message set service. The before-execute hook only defers to the base
 * class.
 */
using System.ComponentModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Contracts.MessageSet;
using Kingdee.BOS.BusinessEntity.MessageSet;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Cache;
using Kingdee.BOS.Core.MessageSet;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Metadata.DataEntity.Elements;
using Kingdee.BOS.App.Core.RegInterface.ModelService;
using Kingdee.BOS.Core;
using Kingdee.BOS.App;
using Kingdee.BOS.App.Core.Warn;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.ServicePlugIn.Warn
{
    /// <summary>
    /// 更新消息中心状态
    /// </summary>
    [Description("预警方案审核操作服务插件")]
    public class RTWarnAuditServicePlugIn : AbstractOperationServicePlugIn
    {
        public override void BeforeExecuteOperationTransaction(BeforeExecuteOperationTransaction e)
        {
            base.BeforeExecuteOperationTransaction(e);
        }
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            // Base handling runs first, so the status changes only after the base
            // end-of-transaction step has finished.
            base.EndOperationTransaction(e);
            // The service is obtained with the operation's context and closed right after its
            // single call, so no instance is kept between operations.
            IMessageSetService messageService = ServiceFactory.GetService<IMessageSetService>(base.Context);
            messageService.SetMsgCenterScheduleStatus(base.Context, "0");
            ServiceFactory.CloseService(messageService);
        }
    }
}
