// Stand-in for the Kingdee BOS platform: data entity helpers.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Orm
{
    public static class OrmUtils
    {
        /// <summary>the value of the entity's primary key property</summary>
        public static object GetPrimaryKeyValue(DynamicObject dataEntity, bool throwOnError)
        {
            if (dataEntity.DynamicObjectType.PrimaryKey == null && throwOnError)
            {
                throw new System.ArgumentException("the entity has no primary key: " + dataEntity.DynamicObjectType.Name);
            }
            return dataEntity.DynamicObjectType.PrimaryKey == null ? null : dataEntity[dataEntity.DynamicObjectType.PrimaryKey.Name];
        }
    }
}
