// Stand-in for the Kingdee BOS platform: typed reads from a data reader (also as its extension methods).
using System;
using System.Data;

namespace Kingdee.BOS.App.Data
{
    public static class DBReaderUtils
    {
        public static string GetString(this IDataReader reader, string fieldName)
        {
            return GetValue<string>(reader, fieldName);
        }

        public static T GetValue<T>(this IDataReader reader, string fieldName)
        {
            return GetValue<T>(reader, reader.GetOrdinal(fieldName));
        }

        /// <summary>a null column reads as the type's default</summary>
        public static T GetValue<T>(this IDataReader reader, int index)
        {
            object value = reader.GetValue(index);
            return value == null || value == DBNull.Value ? default(T) : (T)Convert.ChangeType(value, typeof(T));
        }
    }
}
