// Stand-in for the Kingdee BOS platform: the query description of a form.
namespace Kingdee.BOS.Core.Metadata.QueryElement
{
    public class QueryInfo
    {
        public QueryInfo(BusinessInfo businessInfo)
        {
            BusinessInfo = businessInfo;
        }

        public BusinessInfo BusinessInfo { get; }
    }
}
