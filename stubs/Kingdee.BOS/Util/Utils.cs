// Stand-in for the Kingdee BOS platform: small value helpers.
namespace Kingdee.BOS.Util
{
    public static class ObjectUtils
    {
        public static bool IsNullOrEmptyOrWhiteSpace(object value)
        {
            return value == null || value == System.DBNull.Value || string.IsNullOrWhiteSpace(value.ToString());
        }

        /// <summary>the value as text; null is empty</summary>
        public static string GetString(object value)
        {
            return value == null || value == System.DBNull.Value ? "" : value.ToString();
        }

        public static int Object2Int(object value, int defaultValue)
        {
            int result;
            return value != null && int.TryParse(value.ToString(), out result) ? result : defaultValue;
        }
    }

    public static class StringUtils
    {
        public static bool IsEmpty(string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool EqualsIgnoreCase(string a, string b)
        {
            return string.Equals(a, b, System.StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>marks a class that the platform may replace while running: no effect here</summary>
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class HotUpdateAttribute : System.Attribute
    {
    }
}
