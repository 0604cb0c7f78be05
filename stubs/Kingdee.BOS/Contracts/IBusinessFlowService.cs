// Stand-in for the Kingdee BOS platform: the contract of the business flow service.
using Kingdee.BOS.Core.BusinessFlow.Extend;

namespace Kingdee.BOS.Contracts
{
    public interface IBusinessFlowService
    {
        void SaveModel(Context ctx, BusinessflowModel model);
    }
}
