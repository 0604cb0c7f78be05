// Stand-in for the Kingdee BOS platform: the translation of KSQL into another database's dialect.
using System;

namespace Kingdee.BOS.SQL
{
    public static class TransUtil
    {
        /// <summary>the stand-in runs on SQLite in the SQL Server dialect only: no other dialect can be had</summary>
        public static string Translate(string sql, int dbType)
        {
            throw new NotSupportedException("TransUtil.Translate: no translation into database type " + dbType + " here");
        }
    }
}
