// Stand-in for the Kingdee BOS platform: the query service, over the tables of a form's description.
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.SqlBuilder;

namespace Kingdee.BOS.App.Core
{
    public class QueryService : IQueryService
    {
        public QueryObject GetQueryObject(Context ctx, QueryBuilderParemeter para)
        {
            return new QueryInfo(para.BusinessInfo).BuildQuery(ctx, para.SelectItems, para.FilterClauseWihtKey);
        }
    }
}
