// Stand-in for the Kingdee BOS platform: small value helpers.
namespace Kingdee.BOS.Util
{
    public static class ObjectUtils
    {
        public static bool IsNullOrEmptyOrWhiteSpace(object value)
        {
            return value == null || value == System.DBNull.Value || string.IsNullOrWhiteSpace(value.ToString());
        }

        /// <summary>null, DBNull, an empty text or an empty collection</summary>
        public static bool IsNullOrEmpty(object value)
        {
            System.Collections.ICollection collection = value as System.Collections.ICollection;
            return value == null || value == System.DBNull.Value || value.ToString() == "" || (collection != null && collection.Count == 0);
        }

        public static string GetString(object value)
        {
            return value == null || value == System.DBNull.Value ? string.Empty : value.ToString();
        }
    }

    public static class StringUtils
    {
        public static bool IsEmpty(string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>the first text that is not empty</summary>
        public static string GetFirstString(System.Collections.Generic.List<string> values)
        {
            return System.Linq.Enumerable.FirstOrDefault(values, v => !string.IsNullOrEmpty(v)) ?? string.Empty;
        }
    }

    /// <summary>marks a class that the platform may replace while running: no effect here</summary>
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class HotUpdateAttribute : System.Attribute
    {
    }
}
