// Stand-in for the Kingdee BOS platform: the kinds of fields that an organization change looks at (base data, item class,
// image fields). The form descriptions here declare plain fields only, so no field is of these kinds.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    /// <summary>the base data form that a field refers to</summary>
    public class LookUpObject
    {
        public int StrategyType { get; set; }

        public string OrgFieldName { get; set; }

        public string MasterIdFieldName { get; set; }
    }

    public interface ILookUpField
    {
        LookUpObject LookUpObject { get; }
    }

    public class BaseDataField : Field, ILookUpField
    {
        public BaseDataField(string key, Kingdee.BOS.Orm.Metadata.DataEntity.DynamicProperty dynamicProperty) : base(key, dynamicProperty)
        {
        }

        public LookUpObject LookUpObject { get; set; }

        /// <summary>whether base data of the strategy is kept apart by organization: shared (1) or allocated (2)</summary>
        public static bool CheckOrgSeprStrategyType(int strategyType)
        {
            return strategyType == 1 || strategyType == 2;
        }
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
