// Stand-in for the Kingdee BOS platform: a form's bill type field.
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class BillTypeField : Field
    {
        public BillTypeField(string key, DynamicProperty dynamicProperty) : base(key, dynamicProperty)
        {
        }
    }
}
