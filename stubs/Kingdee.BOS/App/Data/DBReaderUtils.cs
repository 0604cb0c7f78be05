// Stand-in for the Kingdee BOS platform: typed reads from a data reader.
using System;
using System.Data;

namespace Kingdee.BOS.App.Data
{
    public static class DBReaderUtils
    {
        /// <summary>the value of the column, converted to T; a NULL gives T's default</summary>
        public static T GetValue<T>(IDataReader reader, int index)
        {
            object value = reader.GetValue(index);
            return value == null || value == DBNull.Value ? default(T) : (T)Convert.ChangeType(value, typeof(T));
        }

        /// <summary>the column's value as T; a null is T's default</summary>
        public static T GetValue<T>(IDataReader reader, string fieldName)
        {
            object value = reader[fieldName];
            return value == null || value == DBNull.Value ? default(T) : (T)Convert.ChangeType(value, typeof(T));
        }
    }
}
