// Stand-in for the Kingdee BOS platform: the status sync of allocated base data in a synchronous (scheduled) run; the stand-in reports the call.
using System;

namespace Kingdee.BOS.App.Core.BaseService
{
    public class SyncAllocateStatus
    {
        public void UpdateAllocateTable(object[] baseDataIds, string formId, Context ctx, string status, DateTime date)
        {
            Console.Error.WriteLine("SyncAllocateStatus.UpdateAllocateTable formId={0} ids={1} status={2} date={3:yyyy-MM-dd}", formId, string.Join(",", baseDataIds), status, date);
        }
    }
}
