// Stand-in for the Kingdee BOS platform: the server's configuration, with its default values.
namespace Kingdee.BOS
{
    public class KDConfiguration
    {
        public static KDConfiguration Current { get; } = new KDConfiguration();

        /// <summary>how deep a recursion may go</summary>
        public int RecursionLevelLimit { get; set; } = 100;
    }
}
