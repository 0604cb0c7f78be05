// Stand-in for the Kingdee BOS platform: typed reads of a data reader's columns.
using System;
using System.Data;

namespace Kingdee.BOS.App.Data
{
    public static class DBReaderUtils
    {
        /// <summary>the column's value as T; a null reads as T's default</summary>
        public static T GetValue<T>(IDataReader reader, string fieldName)
        {
            object value = reader[fieldName];
            return value == null || value == DBNull.Value ? default(T) : (T)Convert.ChangeType(value, typeof(T));
        }
    }
}
