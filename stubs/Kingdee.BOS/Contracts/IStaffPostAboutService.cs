// Stand-in for the Kingdee BOS platform: the post-role integration's service.
using System.Collections.Generic;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Objects.Post;

namespace Kingdee.BOS.Contracts
{
    public interface IStaffPostAboutService
    {
        PostRoleConfig GetPostRoleIntegrationConfig(Context ctx);

        List<long> GetExtUesrId(Context ctx);

        ServiceResult<List<RoleAppGroupLink>> GetGroupAppByRoleId(Context ctx, List<long> roleIds);
    }
}

namespace Kingdee.BOS.App.Core
{
    /// <summary>the stand-in keeps no post-role links: no user is handled by hand and no role has application groups</summary>
    public class StaffPostAboutService : IStaffPostAboutService
    {
        /// <summary>the system parameter PostRoleConfig (all off where it is not set)</summary>
        public PostRoleConfig GetPostRoleIntegrationConfig(Context ctx)
        {
            return SystemParameterService.Read<PostRoleConfig>(ctx, "PostRoleConfig");
        }

        public List<long> GetExtUesrId(Context ctx)
        {
            return new List<long>();
        }

        public ServiceResult<List<RoleAppGroupLink>> GetGroupAppByRoleId(Context ctx, List<long> roleIds)
        {
            return new ServiceResult<List<RoleAppGroupLink>> { Successful = true, Result = new List<RoleAppGroupLink>() };
        }
    }
}
