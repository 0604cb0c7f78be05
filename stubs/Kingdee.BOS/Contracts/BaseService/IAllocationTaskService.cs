// Stand-in for the Kingdee BOS platform: the contract of the base data allocation tasks.
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Contracts.BaseService
{
    public interface IAllocationTaskService
    {
        void StartAsyncTaskAllocateOperaction(Context ctx, BusinessInfo businessInfo, DynamicObject[] dataEntities);

        void StartAsyncTaskSyncOperaction(Context ctx, BusinessInfo businessInfo, DynamicObject[] dataEntities);
    }
}
