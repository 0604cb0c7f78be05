// Stand-in for the Kingdee BOS platform: the business data service; its cache is outside, so a clearing is reported.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core
{
    public class BusinessDataService
    {
        public void ClearCache(Context ctx, DynamicObjectType dt, List<string> pkIds)
        {
            Console.Error.WriteLine("BusinessDataService.ClearCache type={0} ids={1}", dt.Name, string.Join(",", pkIds));
        }
    }
}
