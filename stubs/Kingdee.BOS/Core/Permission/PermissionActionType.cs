// Stand-in for the Kingdee BOS platform: what an allocation does to a permission item.
namespace Kingdee.BOS.Core.Permission
{
    /// <summary>the value is the permission status that is stored (FPERMISSIONSTATUS): 0 granted, 1 not granted, 2 forbidden</summary>
    public enum PermissionActionType
    {
        AllocateAccess = 0,
        ReallocateAccess = 1,
        Forbidden = 2
    }
}
