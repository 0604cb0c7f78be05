// Stand-in for the Kingdee BOS platform: what an organization change looks at in fields: a field that refers to base data
// (ILookUpField), item class and image fields.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public interface ILookUpField
    {
        LookUpObject LookUpObject { get; }
    }

    public class ItemClassField : Field
    {
        public ItemClassField(string key, Kingdee.BOS.Orm.Metadata.DataEntity.DynamicProperty dynamicProperty) : base(key, dynamicProperty)
        {
        }

        public string OrgFieldKey { get; set; }
    }

    public class ImageField : Field
    {
        public ImageField(string key, Kingdee.BOS.Orm.Metadata.DataEntity.DynamicProperty dynamicProperty) : base(key, dynamicProperty)
        {
        }
    }
}
