/*
 * Applies the same time-zone reference check used on delete to the unaudit operation. A zone that
 * is the system default, the current user's default or some user's default therefore gets a
 * validation error.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.BusinessFlow.FieldEntity;
using Kingdee.BOS.Core.Constant;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.App;
using Kingdee.BOS.Resource;
using System.ComponentModel;
using Kingdee.BOS.Util;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.App.Data;
using System.Data;
using Kingdee.BOS.Contracts.Validation;

namespace Kingdee.BOS.App.ServicePlugIn.Globalization
{
    [Description("服务端反审核操作")]
    public class TimeZonesUnAuditPlugIn : AbstractOperationServicePlugIn
    {
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            // Binding to FBillHead gives the validator the header entities, whose Id is the
            // time-zone id.
            e.Validators.Add(new TimeZonesRefValidator() { EntityKey = "FBillHead" });
        }
    }
}
