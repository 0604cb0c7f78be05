// Stand-in for the Kingdee BOS platform: the query service contract.
using Kingdee.BOS.Core.SqlBuilder;

namespace Kingdee.BOS.Contracts
{
    public interface IQueryService
    {
        /// <summary>the query of the form's rows: the select items by field key, the filter as the WHERE</summary>
        QueryObject GetQueryObject(Context ctx, QueryBuilderParemeter para);
    }
}
