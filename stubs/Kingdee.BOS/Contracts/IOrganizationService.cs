// Stand-in for the Kingdee BOS platform: the organization service's contract.
namespace Kingdee.BOS.Contracts
{
    public interface IOrganizationService
    {
        bool IsExistAssets(Context ctx, long orgId);

        int GetBaseDataType(Context ctx, string formId);

        bool HasNeedSyncAllocateData(Context ctx, string[] baseDataIds, string formId, bool isSynchronous = false);

        void SyncAllocateStatuses(Context ctx, object[] baseDataIds, string title, string status, string formId);

        bool IsBaseDataControlForbidden(Context ctx, string baseDataTypeId, long createOrgId, long useOrgId);
    }
}
