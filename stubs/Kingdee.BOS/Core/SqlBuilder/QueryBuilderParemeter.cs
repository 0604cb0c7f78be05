// Stand-in for the Kingdee BOS platform: a query of a form's data: its filter goes into the WHERE clause.
namespace Kingdee.BOS.Core.SqlBuilder
{
    public class QueryBuilderParemeter
    {
        public string FormId { get; set; }

        public string FilterClauseWihtKey { get; set; }
    }
}
