// Stand-in for the Kingdee BOS platform: the organization service's contract.
namespace Kingdee.BOS.Contracts
{
    public interface IOrganizationService
    {
        bool IsExistAssets(Context ctx, long orgId);
    }
}
