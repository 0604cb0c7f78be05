// Stand-in for the Kingdee BOS platform: small value helpers.
namespace Kingdee.BOS.Util
{
    public static class ObjectUtils
    {
        public static bool IsNullOrEmptyOrWhiteSpace(object value)
        {
            return value == null || value == System.DBNull.Value || string.IsNullOrWhiteSpace(value.ToString());
        }
    }

    public static class StringUtils
    {
        public static bool IsEmpty(string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>the query of the keys in a list parameter, as the table b with the column FID</summary>
        public static string GetSqlWithCardinality(int count, string paramName)
        {
            return string.Format("SELECT /*+ cardinality(b {0})*/ b.FID FROM TABLE(fn_StrSplit({1},',',1)) b", count, paramName);
        }

        public static bool EqualsIgnoreCase(this string value, string other)
        {
            return string.Equals(value, other, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
