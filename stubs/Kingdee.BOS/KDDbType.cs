// Stand-in for the Kingdee BOS platform: the types of SQL parameters.
namespace Kingdee.BOS
{
    public enum KDDbType
    {
        String,
        Int32,
        Int64,
        udt_inttable,
        udt_varchartable
    }
}
