// Stand-in for the Kingdee BOS platform: the head entity of a form.
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public class HeadEntity : Entity
    {
        public HeadEntity(string key, DynamicObjectType dynamicObjectType) : base(key, dynamicObjectType)
        {
        }
    }
}
