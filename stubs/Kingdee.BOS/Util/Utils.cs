// Stand-in for the Kingdee BOS platform: small value helpers.
namespace Kingdee.BOS.Util
{
    public static class ObjectUtils
    {
        public static bool IsNullOrEmptyOrWhiteSpace(object value)
        {
            return value == null || value == System.DBNull.Value || string.IsNullOrWhiteSpace(value.ToString());
        }

        /// <summary>the value as text; null as the empty text</summary>
        public static string GetString(this object value)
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

        public static bool IsInt(string value)
        {
            int number;
            return int.TryParse(value, out number);
        }
    }

    /// <summary>marks a class that the platform may replace while running: no effect here</summary>
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class HotUpdateAttribute : System.Attribute
    {
    }
}
