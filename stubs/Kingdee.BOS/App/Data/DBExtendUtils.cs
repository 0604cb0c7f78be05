// Stand-in for the Kingdee BOS platform: queries over encrypted columns; nothing is encrypted in the stand-in's tables.
using System.Collections.Generic;
using System.Data;

namespace Kingdee.BOS.App.Data
{
    public class EncryptFieldInfo
    {
        public EncryptFieldInfo(string fieldName)
        {
            FieldName = fieldName;
        }

        public string FieldName { get; }
    }

    public static class DBExtendUtils
    {
        public static IDataReader ExecuteReader(Context ctx, string strSQL, List<SqlParam> paramList, List<EncryptFieldInfo> encryptFields)
        {
            return DBUtils.ExecuteReader(ctx, strSQL, paramList);
        }
    }
}
