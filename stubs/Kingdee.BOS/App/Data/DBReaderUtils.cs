// Stand-in for the Kingdee BOS platform: typed values of a data reader.
using System.Data;

namespace Kingdee.BOS.App.Data
{
    public static class DBReaderUtils
    {
        /// <summary>the value as T; null is T's default</summary>
        public static T GetValue<T>(this IDataReader reader, int index)
        {
            object value = reader.GetValue(index);
            return value == null || value == System.DBNull.Value ? default(T) : (T)System.Convert.ChangeType(value, typeof(T));
        }

        public static T GetValue<T>(this IDataReader reader, string name)
        {
            return GetValue<T>(reader, reader.GetOrdinal(name));
        }
    }
}
