// Stand-in for the Kingdee BOS platform: the database service's contract.
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Contracts
{
    public interface IDBService
    {
        void ExecuteBatch(Context ctx, List<string> sqlArray);

        DynamicObjectCollection ExecuteDynamicObject(Context ctx, string sql);
    }
}
