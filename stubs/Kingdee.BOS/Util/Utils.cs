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
    }
}
