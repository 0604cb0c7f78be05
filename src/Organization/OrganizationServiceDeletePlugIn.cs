/*
 * After organizations are deleted, removes the system parameters stored for each deleted
 * organization.
 */
namespace Kingdee.BOS.App.ServicePlugIn.Organization
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Kingdee.BOS.App.Core;
    using Kingdee.BOS.Core.DynamicForm.PlugIn;
    using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;

    /// <summary>
    /// 组织服务端删除插件
    /// </summary>
    public class OrganizationServiceDeletePlugIn : AbstractOperationServicePlugIn
    {
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            //删除组织后，将该组织相关的参数也一并删除
            SystemParameterService sysService = new SystemParameterService();
            IEnumerable<object> orgIds = e.DataEntitys.Select(p => p["Id"]);
            foreach (object orgId in orgIds)
            {
                // Each entity Id is converted to Int64 and handled by its own call, so n deleted
                // organizations mean n DeleteParametersByOrg calls.
                sysService.DeleteParametersByOrg(this.Context, Convert.ToInt64(orgId));
            }
            base.EndOperationTransaction(e);
        }
    }
}
