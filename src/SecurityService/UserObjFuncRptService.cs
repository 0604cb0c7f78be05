using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.ServiceHelper;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.Report.PlugIn;
using Kingdee.BOS.Core.Report.PlugIn.Args;
using Kingdee.BOS.KDSReport.Rpt;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.ServicePlugIn.Permission
{
    class UserOrgFieldPermissionRptServicePlugin : SysReportBaseService
    {
        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {


        }
    }
}
