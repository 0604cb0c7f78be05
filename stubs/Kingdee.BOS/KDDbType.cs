// Stand-in for the Kingdee BOS platform: the types of SQL parameters; an array parameter is a list of keys.
namespace Kingdee.BOS
{
    public enum KDDbType
    {
        AnsiString,
        String,
        Int32,
        Int64,
        Int64Array,
        StringArray,
        Udt
    }
}
