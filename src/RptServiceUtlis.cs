/*
 * Static helpers for report plug-ins that read values from a report filter and build SQL text. One
 * group reads a named custom filter field or the filter string. Another wraps a select in SELECT
 * INTO or CREATE VIEW with a sequence column and an optional extra condition. The rest join
 * conditions with AND and format comma-separated value lists, quoting text and leaving numbers
 * bare.
 */
using System.Collections.Generic;
using System.Globalization;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.ServicePlugIn
{
    /// <summary>
    /// 动态报表服务类函数(私有类库)
    /// </summary>
    internal class RptServiceUtlis
    {

        /// <summary>
        /// 获取报表过滤中的参数对象
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        public static string GetCustomFilterParameterValue(IRptParams filter, string parameterName)
        {
            //参数为null，或筛选器为空时，则直接返回值
            if (filter == null
                || filter.FilterParameter == null
                || filter.FilterParameter.CustomFilter == null)
            {
                // Null here means no filter exists; a field that exists but is null gives an empty
                // string instead.
                return null;
            }
            DynamicObject dyCustomFilter = filter.FilterParameter.CustomFilter;
            var itemCollection = dyCustomFilter.GetDataEntityType().Properties;
            // Only fields defined on the filter's dynamic type are read, so an unknown name
            // returns null rather than throwing.
            if (itemCollection.ContainsKey(parameterName))
            {
                return GetValue(dyCustomFilter, parameterName);
            }
            return null;
        }
        /// <summary>
        /// 获取参数赛选
        /// </summary>
        public static string GetParameterFilter(IRptParams filter)
        {
            if (filter != null && filter.FilterParameter != null)
            {
                // A null filter string becomes empty, so callers can test it with a plain
                // emptiness check.
                return filter.FilterParameter.FilterString ?? string.Empty;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 创建临时表查询语句Sql语句
        /// </summary>
        /// <param name="temporaryTableName"></param>
        /// <param name="strSelectSql"></param>
        /// <param name="strParaFilter"></param>
        /// <param name="seqSql"></param>
        /// <returns></returns>
        public static string BuildCreateTemplabeTableSql(string temporaryTableName, string strSelectSql, string strParaFilter, string seqSql)
        {
            // For "A=1" this yields " AND (A=1)"; blank or whitespace input leaves only WHERE 1=1.
            strParaFilter = !string.IsNullOrWhiteSpace(strParaFilter) ? string.Format(" AND ({0})", strParaFilter) : string.Empty;
            // With seqSql "1 AS FSEQ", table TMP and select "SELECT X FROM Y", this gives " SELECT
            // T.*,1 AS FSEQ INTO TMP FROM (SELECT X FROM Y) T WHERE 1=1 " plus the condition.
            string strFmt = " SELECT T.*,{0} INTO {1} FROM ({2}) T WHERE 1=1 {3} ";
            string strSql = string.Format(strFmt, seqSql, temporaryTableName, strSelectSql, strParaFilter);
            return strSql;
        }

        /// <summary>
        /// 创建View查询语句Sql语句
        /// </summary>
        /// <param name="temporaryTableName"></param>
        /// <param name="strSelectSql"></param>
        /// <param name="strParaFilter"></param>
        /// <param name="seqSql"></param>
        /// <returns></returns>
        public static string BuildCreateTemplabeTableSql_View(string temporaryTableName, string strSelectSql, string strParaFilter, string seqSql)
        {
            strParaFilter = !string.IsNullOrWhiteSpace(strParaFilter) ? string.Format(" AND ({0})", strParaFilter) : string.Empty;
            // The placeholder order differs from the table version: the view name comes first,
            // then seqSql.
            string strFmt = "CREATE VIEW  {0} AS SELECT T.*,{1} FROM ({2}) T WHERE 1=1 {3} ";
            string strSql = string.Format(strFmt, temporaryTableName, seqSql, strSelectSql, strParaFilter);
            return strSql;
        }

        /// <summary>
        /// 拼接SQl之间通过 AND 进行的拼接
        /// </summary>
        /// <param name="strFilters"></param>
        /// <returns></returns>
        public static string JoinFilterString(List<string> strFilters)
        {
            if (ListUtils.IsEmpty<string>(strFilters))
            {
                return string.Empty;
            }
            // ["A=1","B=2"] gives "A=1 AND B=2"; no parentheses are added around each condition.
            return string.Join(" AND ", strFilters);
        }

        /// <summary>
        /// 创建Sql语句
        /// </summary>
        /// <param name="strKeys"></param>
        /// <returns></returns>
        public static string BuildInKeyStringFilter(IEnumerable<string> strKeys)
        {
            if (ListUtils.IsEmpty<string>(strKeys))
            {
                return string.Empty;
            }
            List<string> strings = new List<string>();
            foreach (var item in strKeys)
            {
                // Each key is quoted and inner single quotes are doubled, so O'Neil becomes
                // 'O''Neil'; a null key becomes ''. The result has no parentheses, so the caller
                // supplies IN (...).
                strings.Add(string.Format("'{0}'", item == null ? null : item.Replace("'", "''")));
            }
            string strFilter = string.Join(",", strings);
            return strFilter;
        }
     
        /// <summary>
        /// 构造SQL语句,当 "ID","number"类型只
        /// 若数据重复,可能出现数据不准确
        /// 重复导致丢失数据
        /// 造成所谓的数据不准问题
        /// </summary>
        /// <param name="strKeys">键值</param>
        ///<returns>拼接后的SQL过滤条件</returns>
        public static string BuildInKeyNumberFilter(IEnumerable<string> strKeys)
        {
            
            if (ListUtils.IsEmpty<string>(strKeys))
            {
                return string.Empty;
            }
			
			List<string> strings = new List<string>();
			foreach (var item in strKeys)
			{
				decimal number;
				// A null key becomes the SQL literal NULL rather than a quoted string.
				if (item == null)
				{
					strings.Add("NULL");
				}
				else if (decimal.TryParse(item, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out number))
				{
					strings.Add(item);
				}
				else
				{
					// A non-numeric key is quoted with single quotes doubled, as in
					// BuildInKeyStringFilter.
					strings.Add(string.Format("'{0}'", item.Replace("'", "''")));
				}
			}
			string strFilter = string.Join(",", strings);
            return strFilter;
        }

		/// <summary>
		/// 构造SQL语句,当 "ID","number"类型只
		/// 若数据重复,可能出现数据不准确
		/// 重复导致丢失数据
		/// 造成所谓的数据不准问题
		/// </summary>
		/// <param name="strKeys">键值</param>
		///<returns>拼接后的SQL过滤条件</returns>
		public static string BuildInKeyNumberFilter(IEnumerable<long> strKeys)
        {
            if (ListUtils.IsEmpty<long>(strKeys))
            {
                return string.Empty;
            }
            // {1, 2, 3} gives "1,2,3"; longs need no quoting.
            string strFilter = string.Join(",", strKeys);
            return strFilter;
        }

        /// <summary>
        /// 获取报表过滤参数中的值，含报表过滤参数key检测
        /// </summary>
        /// <param name="dyObj">元数据信息</param>
        /// <param name="key">参数Key值</param>
        /// <returns></returns>
        private static string GetValue(DynamicObject dyObj, string key)
        {
            // The caller has already checked that the key exists, so only a null value remains to
            // handle here.
            object val = dyObj[key];
            if (val == null)
            {
                return string.Empty;
            }
            return val.ToString();
        }

    }

}
