// Stand-in for the Kingdee BOS platform: small value helpers.
namespace Kingdee.BOS.Util
{
    public static class ObjectUtils
    {
        public static bool IsNullOrEmptyOrWhiteSpace(this object value)
        {
            return value == null || value == System.DBNull.Value || string.IsNullOrWhiteSpace(value.ToString());
        }

        /// <summary>the value as text; null reads as empty</summary>
        public static string GetString(this object value)
        {
            return value == null || value == System.DBNull.Value ? string.Empty : value.ToString();
        }

        public static string Object2String(object value)
        {
            return GetString(value);
        }
    }

    public static class StringUtils
    {
        public static bool IsEmpty(string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// the platform's select of a list parameter's values as a table b with the column FID (fn_StrSplit; type 1 numbers,
        /// 2 text), in parentheses where it stands after IN
        /// </summary>
        public static string GetSqlWithCardinality(int count, string paramName, int type = 1, bool withBrackets = false)
        {
            string sql = string.Format("SELECT /*+ cardinality(b {0})*/ FID FROM TABLE(fn_StrSplit({1},',',{2})) b", count, paramName, type);
            return withBrackets ? "(" + sql + ")" : sql;
        }
    }

    /// <summary>marks a class that the platform may replace while running: no effect here</summary>
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class HotUpdateAttribute : System.Attribute
    {
    }
}
