// Stand-in for the Kingdee BOS platform: an entry of the operation log.
namespace Kingdee.BOS.Core.Log
{
    public enum OperatingEnvironment
    {
        Client
    }

    public class LogObject
    {
        public OperatingEnvironment Environment { get; set; }

        public string ObjectTypeId { get; set; }

        public string SubSystemId { get; set; }

        public string OperateName { get; set; }

        public string Description { get; set; }
    }
}
