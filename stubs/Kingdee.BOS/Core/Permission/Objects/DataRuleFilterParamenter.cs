// Stand-in for the Kingdee BOS platform: the request for a user's data rule filter on a form, and its result.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Permission.Objects
{
    public class DataRuleFilterParamenter
    {
        public DataRuleFilterParamenter(string formId)
        {
            FormId = formId;
        }

        public string FormId { get; }

        public long UserId { get; set; }

        public bool IsEnabledIsolateOrgIds { get; set; }

        public List<long> bzIsolateOrgIds { get; set; }

        public bool IsLookUp { get; set; }

        public string ParentFormId { get; set; }

        public bool IsLoadByRPT { get; set; }
    }

    public class DataRuleFilterObject
    {
        /// <summary>the condition on the form's head table; empty where no data rule applies</summary>
        public string FilterString { get; set; }
    }
}
