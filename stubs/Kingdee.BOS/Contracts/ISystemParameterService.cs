// Stand-in for the Kingdee BOS platform: the contract of the system parameter service.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Contracts
{
    public interface ISystemParameterService
    {
        DynamicObject[] LoadBillGlobalParameterWithCache(Context ctx, string[] formIds);

        Kingdee.BOS.BusinessEntity.UserManager.EnterpriseMB GetEnterpriseMBPara(Context ctx);
    }
}
