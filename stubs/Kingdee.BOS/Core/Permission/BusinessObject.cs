// Stand-in for the Kingdee BOS platform: a business object under permission control.
namespace Kingdee.BOS.Core.Permission
{
    public class BusinessObject
    {
        public long UserId { get; set; }

        /// <summary>the form id of the object (T_META_OBJECTTYPE.FID)</summary>
        public string Id { get; set; }

        public int PermissionControl { get; set; }
    }

    public class PermissionAuthResult
    {
        public bool Passed { get; set; }
    }
}
