// Stand-in for the Kingdee BOS platform: the fields and the filter of a load through a form's description.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata
{
    /// <summary>filters by entity: their SQL texts go into the WHERE clause, joined by AND</summary>
    public class OQLFilter : List<OQLFilterHeadEntityItem>
    {
        public static OQLFilter CreateHeadEntityFilter(string filterString)
        {
            return new OQLFilter { new OQLFilterHeadEntityItem { EntityKey = "FBillHead", FilterString = filterString } };
        }
    }

    public class OQLFilterHeadEntityItem
    {
        public string EntityKey { get; set; }

        public string FilterString { get; set; }
    }
}
