// Stand-in for the Kingdee BOS platform: the staff and post service of the post-role integration.
using System.Collections.Generic;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Core.Objects.Post;

namespace Kingdee.BOS.Contracts
{
    public interface IStaffPostAboutService
    {
        PostRoleConfig GetPostRoleIntegrationConfig(Context ctx);

        ResultInfo<List<int>> GetPersonByPostId(Context ctx, int postId);

        ResultInfo<List<UserRoleLink>> GetUserInfoBypersonID(Context ctx, List<int> personIds);

        ResultInfo<List<PostRoleLink>> GetPersonInfoByPersonId(Context ctx, List<int> personIds);

        ResultInfo<List<long>> GetFiltRoleIdByOrgId(Context ctx, List<long> roleIds, long orgId);

        ResultInfo<List<long>> GetUserInfoByRoleId(Context ctx, long roleId);

        ResultInfo<List<UserRoleLink>> GetUserInfobyUserid(Context ctx, long userId);

        ResultInfo<List<RoleAppGroupLink>> GetGroupAppByRoleId(Context ctx, List<long> roleIds);

        List<long> GetExtUesrId(Context ctx);

        void SaveUpdateLog(Context ctx, string operateName, string regUserName, string operateResult, string description);
    }
}
