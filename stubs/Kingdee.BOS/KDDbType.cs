// Stand-in for the Kingdee BOS platform: the type of an SQL parameter.
namespace Kingdee.BOS
{
    public enum KDDbType
    {
        String
    }
}
