// Stand-in for the Kingdee BOS platform: the base data service contract.
using System.Collections.Generic;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Contracts
{
    public interface IBusinessDataService
    {
        /// <summary>drops the cached data entities of the type with these keys</summary>
        void ClearCache(Context ctx, DynamicObjectType dt, IEnumerable<object> pkValues);
    }
}
