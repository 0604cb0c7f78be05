// Stand-in for the Kingdee BOS platform: the platform's parameter types.
namespace Kingdee.BOS
{
    public enum KDDbType
    {
        AnsiString,
        Int64,
        Structured
    }
}
