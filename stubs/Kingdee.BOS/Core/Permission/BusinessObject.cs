// Stand-in for the Kingdee BOS platform: a business object whose permission is checked, and the check's result.
namespace Kingdee.BOS.Core.Permission
{
    public class BusinessObject
    {
        public long UserId { get; set; }

        /// <summary>the form id of the object</summary>
        public string Id { get; set; }

        public int PermissionControl { get; set; }
    }

    public class PermissionAuthResult
    {
        public bool Passed { get; set; }
    }
}
