// Stand-in for the Kingdee BOS platform: the permission service's inner part.
namespace Kingdee.BOS.Contracts
{
    public interface IPermissionInnerService
    {
        /// <summary>a condition on the organization column that keeps the organizations not forbidden</summary>
        string GetForbiddenOrgFilter(Context ctx, string orgFieldName);
    }
}
