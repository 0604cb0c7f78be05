// Stand-in for the Kingdee BOS platform: the settings of the application server; no debug log is configured here.
namespace Kingdee.BOS
{
    public class KDConfiguration
    {
        /// <summary>the settings in force: the host sets them from its input</summary>
        public static KDConfiguration Current { get; set; } = new KDConfiguration();

        public bool IsStartWriteDebugLog { get; set; }

        /// <summary>how deep a recursion may go</summary>
        public int RecursionLevelLimit { get; set; } = 100;

        /// <summary>minutes that a network control record must stand before another user may delete it; 0: no wait</summary>
        public int NetCtrlMonitorDeleteMinTime { get; set; }

        /// <summary>the address of the management site; none here</summary>
        public string ManagementSiteUrl { get; set; }

        public bool IsUpdateYZJInfo { get; set; }
    }
}
