// Stand-in for the Kingdee BOS platform: the service of users, staff and posts.
using System.Collections.Generic;
using Kingdee.BOS.Core.Objects.Post;

namespace Kingdee.BOS.Contracts
{
    public interface IStaffPostAboutService
    {
        ResultInfo<List<UserRoleLink>> GetUserInfobyUserid(Context ctx, long userId);
    }
}
