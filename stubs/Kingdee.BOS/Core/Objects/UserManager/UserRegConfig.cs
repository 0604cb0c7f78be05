// Stand-in for the Kingdee BOS platform: how users are registered with the cloud (parameter object UserRegConfig).
namespace Kingdee.BOS.Core.Objects.UserManager
{
    public class UserRegConfig
    {
        public bool IsRegForbiddenUser { get; set; }

        public bool IsAutoSyncRegUser { get; set; }

        public bool IsAutoSyncYZJUser { get; set; }
    }
}
