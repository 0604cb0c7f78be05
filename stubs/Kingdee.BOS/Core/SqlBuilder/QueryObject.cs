// Stand-in for the Kingdee BOS platform: the query of a form by field keys, and the SQL that it comes to.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.QueryElement;

namespace Kingdee.BOS.Core.Metadata
{
    /// <summary>a key to select, with the name of its column in the rows ("key As name")</summary>
    public class SelectorItemInfo
    {
        public SelectorItemInfo(string key) : this(key, null)
        {
        }

        public SelectorItemInfo(string key, string alias)
        {
            Key = key;
            Alias = alias;
        }

        public string Key { get; }

        public string Alias { get; }

        /// <summary>the items of a comma separated list</summary>
        public static List<SelectorItemInfo> CreateItems(string selectItems)
        {
            return selectItems.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).Select(s =>
            {
                int at = s.IndexOf(" As ", System.StringComparison.OrdinalIgnoreCase);
                return at < 0 ? new SelectorItemInfo(s, null) : new SelectorItemInfo(s.Substring(0, at).Trim(), s.Substring(at + 4).Trim());
            }).ToList();
        }
    }
}

namespace Kingdee.BOS.Core.SqlBuilder
{
    public class QueryBuilderParemeter
    {
        public string FormId { get; set; }

        public BusinessInfo BusinessInfo { get; set; }

        public string TableName { get; set; }

        public List<SelectorItemInfo> SelectItems { get; set; }

        /// <summary>SQL filter text, the WHERE of the query</summary>
        public string FilterClauseWihtKey { get; set; }
    }

    public class QueryObject
    {
        public string SQLSelect { get; set; }

        public string SQLFrom { get; set; }

        public string SQLWhere { get; set; }

        public string SQLOrderBy { get; set; }

        public string SQLGroupBy { get; set; }

        public bool IsDistincted { get; set; }
    }

    public static class QueryUtilExtend
    {
        public static string ToSqlQueryString(QueryObject oQuery)
        {
            StringBuilder sql = new StringBuilder(" SELECT ").Append(oQuery.IsDistincted ? " DISTINCT " : "").Append(oQuery.SQLSelect);
            sql.Append(" FROM ").Append(oQuery.SQLFrom);
            if (!string.IsNullOrWhiteSpace(oQuery.SQLWhere))
            {
                sql.Append(" WHERE ").Append(oQuery.SQLWhere);
            }
            if (!string.IsNullOrWhiteSpace(oQuery.SQLGroupBy))
            {
                sql.Append(" GROUP BY ").Append(oQuery.SQLGroupBy);
            }
            if (!string.IsNullOrWhiteSpace(oQuery.SQLOrderBy))
            {
                sql.Append(" ORDER BY ").Append(oQuery.SQLOrderBy);
            }
            return sql.ToString();
        }
    }
}
