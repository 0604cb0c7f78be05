// Stand-in for the Kingdee BOS platform: the parameter types of the platform's SQL.
namespace Kingdee.BOS
{
    /// <summary>the type of a SQL parameter, by the names of System.Data.DbType; the table types (Structured, udt...) carry
    /// a list of values</summary>
    public enum KDDbType
    {
        AnsiString,
        String,
        Int32,
        Int64,
        Int64Array,
        DateTime,
        StringArray,
        Structured,
        Udt,
        udt_inttable,
        udt_varchartable,
        udt_nvarchartable
    }
}
