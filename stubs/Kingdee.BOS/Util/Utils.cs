// Stand-in for the Kingdee BOS platform: small value helpers.
namespace Kingdee.BOS.Util
{
    public static class ObjectUtils
    {
        public static bool IsNullOrEmpty(object value)
        {
            System.Collections.ICollection collection = value as System.Collections.ICollection;
            return value == null || value == System.DBNull.Value || (collection != null ? collection.Count == 0 : value.ToString().Length == 0);
        }

        public static bool IsNullOrEmptyOrWhiteSpace(this object value)
        {
            return value == null || value == System.DBNull.Value || string.IsNullOrWhiteSpace(value.ToString());
        }


        /// <summary>the object's public values of simple types, serialized as JSON bytes</summary>
        public static byte[] GetObjectSream(object value)
        {
            System.Collections.Generic.Dictionary<string, object> values = new System.Collections.Generic.Dictionary<string, object>();
            foreach (System.Reflection.PropertyInfo property in value.GetType().GetProperties())
            {
                System.Type type = property.PropertyType;
                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal))
                {
                    values[property.Name] = property.GetValue(value);
                }
            }
            return System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(values);
        }

        /// <summary>the value as text; null is empty</summary>
        public static string GetString(this object value)
        {
            return value == null || value == System.DBNull.Value ? "" : value.ToString();
        }

        public static string Object2String(object value)
        {
            return GetString(value);
        }

        public static int Object2Int(object value, int defaultValue = 0)
        {
            int result;
            return value != null && int.TryParse(value.ToString(), out result) ? result : defaultValue;
        }

        /// <summary>a copy of the object's fields (a copied Context shares the connection)</summary>
        public static object CreateCopy(object value)
        {
            return typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(value, null);
        }
    }

    public static class StringUtils
    {
        public static bool IsEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool EqualsIgnoreCase(this string a, string b)
        {
            return string.Equals(a, b, System.StringComparison.OrdinalIgnoreCase);
        }

        public static string GetRandomString()
        {
            return System.Guid.NewGuid().ToString("N").Substring(0, 8);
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

        public static bool IsInt(string value)
        {
            int number;
            return int.TryParse(value, out number);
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
