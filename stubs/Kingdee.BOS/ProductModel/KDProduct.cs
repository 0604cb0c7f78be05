// Stand-in for the Kingdee BOS platform: the product model of the data center and its registered users.
using System.Collections.Generic;
using Kingdee.BOS.BusinessEntity.UserManager;

namespace Kingdee.BOS.ProductModel
{
    public class KDProduct
    {
        public bool IsPublicCloud { get; set; }

        public bool IsRegisterUserOnDB { get; set; }

        public bool IsRegisterUserControlPolicyV2 { get; set; }

        public string K3CloudProductInstanceID { get; set; }

        public List<LoggedOnUserInfo> RegUsers { get; set; } = new List<LoggedOnUserInfo>();
    }
}
