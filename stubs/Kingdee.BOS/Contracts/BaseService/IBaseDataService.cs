// Stand-in for the Kingdee BOS platform: the base data service's contract.
namespace Kingdee.BOS.Contracts.BaseService
{
    public interface IBaseDataService
    {
        string GetBaseDataTypeName(Context ctx, string baseDataTypeId);
    }
}
