// Stand-in for the Kingdee BOS platform: a filter on a form's data: SQL conditions on its head entity.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata
{
    /// <summary>the conditions, joined by AND, go into the WHERE clause of the head entity's table</summary>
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
}
