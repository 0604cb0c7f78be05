// Stand-in for the Kingdee BOS platform: the versioned allocation of base data, which no base data type has here:
// the db keeps no version tables, so allocation runs on T_ORG_BASEDATAALLOCATEENTRY alone.
using Kingdee.BOS.Contracts.BaseService;

namespace Kingdee.BOS.App.Core
{
    public class AllocationSettingService : IAllocationSettingService, IAllocatedDataVerService, IAllocationTableService
    {
        public bool BaseDataIsEnabledVerAllocation(Context ctx, string formId)
        {
            return false;
        }

        public bool IsEnabledVer(Context ctx, string formId, int verType)
        {
            return false;
        }

        public AllocatedDataTableInfo GetTableInfo(Context ctx, string formId)
        {
            return null;
        }
    }
}
