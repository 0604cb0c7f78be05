// Stand-in for the Kingdee BOS platform: the parameter types of DBUtils.
namespace Kingdee.BOS
{
    public enum KDDbType
    {
        Int64,
        String,
        /// <summary>a table of whole numbers, passed as an array</summary>
        udt_inttable,
        /// <summary>a table of texts, passed as an array</summary>
        udt_nvarchartable
    }
}
