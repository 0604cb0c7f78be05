// Stand-in for the Kingdee BOS platform: helpers on data entities.
using System;
using System.Linq;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Util
{
    public static class DynamicObjectUtils
    {
        /// <summary>whether the entity's type has the property</summary>
        public static bool Contains(DynamicObject dataEntity, string propertyName)
        {
            return dataEntity.DynamicObjectType.Properties.Any(p => string.Equals(p.Name, propertyName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
