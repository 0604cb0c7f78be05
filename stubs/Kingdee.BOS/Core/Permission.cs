// Stand-in for the Kingdee BOS platform: permission types.
namespace Kingdee.BOS.Core.Permission
{
    public enum UserType
    {
        Normal,
        Admin,
        管理员 = Admin,
        Organization
    }

    public class Organization
    {
        public long Id { get; set; }
    }
}
