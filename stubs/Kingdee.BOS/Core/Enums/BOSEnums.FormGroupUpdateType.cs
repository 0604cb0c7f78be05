// Stand-in for the Kingdee BOS platform: the kinds of job in the group level job table (FTYPE).
namespace Kingdee.BOS.Core.Enums
{
    public static partial class BOSEnums
    {
        public enum FormGroupUpdateType
        {
            GroupUpdate = 1,
            GroupLevelDelete = 2
        }
    }
}
