// Stand-in for the Kingdee BOS platform: the binding of users to cloud accounts, outside; the stand-in reports the call.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Contracts.CloudPlat
{
    public interface ICloudAccountService
    {
        void BatchUnBindCloudAccount(Context ctx, List<long> userIds);
    }

    public class CloudAccountService : ICloudAccountService
    {
        public void BatchUnBindCloudAccount(Context ctx, List<long> userIds)
        {
            Console.Error.WriteLine("CloudAccountService.BatchUnBindCloudAccount userIds={0}", string.Join(",", userIds));
        }
    }
}
