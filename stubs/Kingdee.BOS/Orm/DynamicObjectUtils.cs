// Stand-in for the Kingdee BOS platform: helpers on data entities.
using System;
using System.Linq;

namespace Kingdee.BOS.Orm.DataEntity
{
    public static class DynamicObjectUtils
    {
        /// <summary>whether the entity's type declares the property, or the entity carries a value for it</summary>
        public static bool Contains(DynamicObject dataEntity, string propertyName)
        {
            return dataEntity.DynamicObjectType.Properties.Any(p => string.Equals(p.Name, propertyName, StringComparison.OrdinalIgnoreCase))
                || dataEntity[propertyName] != null;
        }
    }
}
