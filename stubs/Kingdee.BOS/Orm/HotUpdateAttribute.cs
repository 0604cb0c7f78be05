// Stand-in for the Kingdee BOS platform: the mark of a class that the platform may replace while running (no effect here).
namespace Kingdee.BOS.Orm.DataEntity
{
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class HotUpdateAttribute : System.Attribute
    {
    }
}
