// Stand-in for the Kingdee BOS platform: helpers on data entities.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Util
{
    public static class DynamicObjectUtils
    {
        /// <summary>whether the entity's type has a property of this name</summary>
        public static bool Contains(DynamicObject dataObject, string propertyName)
        {
            return dataObject.Contains(propertyName);
        }
    }
}
