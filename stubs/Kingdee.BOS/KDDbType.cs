// Stand-in for the Kingdee BOS platform: the platform's kinds of SQL parameter.
namespace Kingdee.BOS
{
    public enum KDDbType
    {
        AnsiString,
        String,
        Int64,
        DateTime,
        StringArray,
        /// <summary>a list of values, read in SQL through fn_StrSplit</summary>
        Udt
    }
}
