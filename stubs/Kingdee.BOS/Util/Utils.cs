// Stand-in for the Kingdee BOS platform: small value helpers.
namespace Kingdee.BOS.Util
{
    public static class ObjectUtils
    {
        public static bool IsNullOrEmptyOrWhiteSpace(object value)
        {
            return value == null || value == System.DBNull.Value || string.IsNullOrWhiteSpace(value.ToString());
        }

        /// <summary>the value as text; null and DBNull as an empty text</summary>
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
    }

    /// <summary>marks a class that the platform may replace while running: no effect here</summary>
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class HotUpdateAttribute : System.Attribute
    {
    }
}
