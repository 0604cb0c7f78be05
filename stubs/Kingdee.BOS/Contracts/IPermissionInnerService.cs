// Stand-in for the Kingdee BOS platform: the inner permission service that batch allocations call.
using System.Collections.Generic;
using Kingdee.BOS.Core.Permission;

namespace Kingdee.BOS.Contracts
{
    public interface IPermissionInnerService
    {
        List<BusinessObject> GetAllPermissionControledBizObjects(Context ctx, string filter);

        void AllocatePermissionByObject(Context ctx, long[] roleIds, Dictionary<string, PermissionActionType> objectActions);

        void AllocatePermissionByObject(Context ctx, long[] roleIds, List<BusinessObject> objects, Dictionary<string, PermissionActionType> groupActions, Dictionary<string, PermissionActionType> itemActions, bool isBatch);

        void AllocatePermissionByRole(Context ctx, long[] roleIds, PermissionActionType action);

        void AllocatePermissionByRole(Context ctx, long[] roleIds, Dictionary<string, PermissionActionType> groupActions, Dictionary<string, PermissionActionType> itemActions);

        /// <summary>a condition on the organization column that keeps the organizations not forbidden</summary>
        string GetForbiddenOrgFilter(Context ctx, string orgFieldName);
    }
}
