// Stand-in for the Kingdee BOS platform: the settings of the application server; none is switched on here.
namespace Kingdee.BOS
{
    public class KDConfiguration
    {
        public static KDConfiguration Current { get; } = new KDConfiguration();

        public bool IsStartWriteDebugLog { get; set; }

        /// <summary>the address of the management site; none here</summary>
        public string ManagementSiteUrl { get; set; }

        public bool IsUpdateYZJInfo { get; set; }
    }
}
