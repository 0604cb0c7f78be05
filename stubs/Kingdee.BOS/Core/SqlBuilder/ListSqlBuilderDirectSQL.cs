// Stand-in for the Kingdee BOS platform: builds the list SQL of a form from its description.
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.QueryElement;

namespace Kingdee.BOS.Core.SqlBuilder
{
    public class SqlBuilderParameter
    {
        /// <summary>field keys, or the primary key column</summary>
        public List<string> SelectedFieldKeys { get; set; }

        public string DataRuleFilterString { get; set; }
    }

    /// <summary>the SQL of a list: the selected keys of the form's rows</summary>
    public class ListSqlBuilderDirectSQL
    {
        private readonly Context _ctx;

        private readonly QueryInfo _queryInfo;

        private readonly SqlBuilderParameter _parameter;

        public ListSqlBuilderDirectSQL(Context ctx, QueryInfo queryInfo, SqlBuilderParameter parameter)
        {
            _ctx = ctx;
            _queryInfo = queryInfo;
            _parameter = parameter;
        }

        public bool UserTopSearch { get; set; }

        public bool IsSingleForQuery { get; set; }

        public string BuildSqlForQuery()
        {
            return QueryUtilExtend.ToSqlQueryString(_queryInfo.BuildQuery(_ctx, _parameter.SelectedFieldKeys.Select(k => new Kingdee.BOS.Core.Metadata.SelectorItemInfo(k, null)), null));
        }

        /// <summary>one statement: the selected columns of the head table, under the data rule</summary>
        public List<string> BuildSqlForList(ref string tableName)
        {
            Orm.Metadata.DataEntity.DynamicObjectType head = _queryInfo.BusinessInfo.GetDynamicObjectType();
            tableName = head.TableName;
            IEnumerable<string> columns = _parameter.SelectedFieldKeys.Select(key =>
            {
                Field field = _queryInfo.BusinessInfo.GetField(key);
                return field != null && field.DynamicProperty.ColumnName != null ? field.DynamicProperty.ColumnName : key;
            });
            string where = string.IsNullOrWhiteSpace(_parameter.DataRuleFilterString) ? "" : " WHERE (" + _parameter.DataRuleFilterString + ")";
            return new List<string> { string.Format("SELECT {0} FROM {1}{2}", string.Join(",", columns), head.TableName, where) };
        }
    }
}
