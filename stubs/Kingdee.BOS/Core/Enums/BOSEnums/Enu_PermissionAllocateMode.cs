// Stand-in for the Kingdee BOS platform: the modes of a batch permission allocation.
namespace Kingdee.BOS.Core.Enums.BOSEnums
{
    /// <summary>how a batch allocation names the permissions: all items of each object, by item group, or item by item</summary>
    public enum Enu_PermissionAllocateMode
    {
        ByAllObject = 1,
        ByObjectGroup = 2,
        ByObjectItem = 3
    }
}
