// Stand-in for the Kingdee BOS platform: the allocation tasks run in the background (the scheduler); the stand-in reports each task it is given.
using System;
using System.Linq;
using Kingdee.BOS.Contracts.BaseService;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core
{
    public class AllocationTaskService : IAllocationTaskService
    {
        public void StartAsyncTaskAllocateOperaction(Context ctx, BusinessInfo businessInfo, DynamicObject[] dataEntities)
        {
            Console.Error.WriteLine("AllocationTaskService.StartAsyncTaskAllocateOperaction formId={0} ids={1}", businessInfo.GetForm().Id, string.Join(",", dataEntities.Select(d => d["Id"])));
        }

        public void StartAsyncTaskSyncOperaction(Context ctx, BusinessInfo businessInfo, DynamicObject[] dataEntities)
        {
            Console.Error.WriteLine("AllocationTaskService.StartAsyncTaskSyncOperaction formId={0} ids={1}", businessInfo.GetForm().Id, string.Join(",", dataEntities.Select(d => d["Id"])));
        }
    }
}
