// Stand-in for the Kingdee BOS platform: a filter of a form's heads and the fields to load.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata
{
    /// <summary>the items are joined with AND</summary>
    public class OQLFilter : List<OQLFilterHeadEntityItem>
    {
        public static OQLFilter CreateHeadEntityFilter(string filterString)
        {
            return new OQLFilter { new OQLFilterHeadEntityItem { FilterString = filterString } };
        }
    }

    public class OQLFilterHeadEntityItem
    {
        public string FilterString { get; set; }
    }

    public class SelectorItemInfo
    {
        public SelectorItemInfo(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }
}
