// Stand-in for the Kingdee BOS platform: the permission service's inner part.
using Kingdee.BOS.Contracts;

namespace Kingdee.BOS.App.Core
{
    public class PermissionInnerService : IPermissionInnerService
    {
        public string GetForbiddenOrgFilter(Context ctx, string orgFieldName)
        {
            return string.Format("{0} NOT IN (SELECT FORGID FROM T_ORG_ORGANIZATIONS WHERE FFORBIDSTATUS = 'B')", orgFieldName);
        }
    }
}
