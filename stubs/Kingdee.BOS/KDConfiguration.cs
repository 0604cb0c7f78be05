// Stand-in for the Kingdee BOS platform: the server's configuration; no debug log is configured here.
namespace Kingdee.BOS
{
    public class KDConfiguration
    {
        public static KDConfiguration Current { get; } = new KDConfiguration();

        public bool IsStartWriteDebugLog { get; set; }
    }
}
