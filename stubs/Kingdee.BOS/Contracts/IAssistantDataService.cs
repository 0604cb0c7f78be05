// Stand-in for the Kingdee BOS platform: the assistant data service contract.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Contracts
{
    public interface IAssistantDataService
    {
        /// <summary>0: no other value of the category has the name; 1: one has; 2: only a forbidden one has</summary>
        int IsExistSameName(Context ctx, DynamicObject dataEntity);

        bool IsExistSameCode(Context ctx, DynamicObject dataEntity);
    }
}
