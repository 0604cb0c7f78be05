// Stand-in for the Kingdee BOS platform: the platform's enumerations that the plug-ins name.
namespace Kingdee.BOS.Core.Enums
{
    public static partial class BOSEnums
    {
        /// <summary>how a report keeps its temporary table; the plug-ins here create their own table or view</summary>
        public enum Enu_TempTableType
        {
            Physical,
            PhysicsTable,
            View,
            UserDbTable,
            CreateGlobalTempTable,
            Local,
            Normal,
            Count
        }

        /// <summary>how a batch allocation names the permissions: all items of each object, by item group, or item by item</summary>
        public enum Enu_PermissionAllocateMode
        {
            ByAllObject = 1,
            ByObjectGroup = 2,
            ByObjectItem = 3
        }
    }
}
