// Stand-in for the Kingdee BOS platform: a user as the staff and post service returns it.
namespace Kingdee.BOS.Core.Objects.Post
{
    public class UserRoleLink
    {
        public string Username { get; set; }
    }
}
