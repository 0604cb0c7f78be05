// Stand-in for the Kingdee BOS platform: the engine that sets the organization fields of a bill in an organization change.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core
{
    /// <summary>the bill that a change works on</summary>
    public class BillInfo
    {
        public Context CTX { get; set; }

        public BusinessInfo BusinessInfo { get; set; }

        public DynamicObject DObj { get; set; }
    }

    /// <summary>how a change sets a field: ControlTypeId 2 sets the new organization, any other the default value</summary>
    public class OrgRefFieldConfig
    {
        public string FieldKey { get; set; }

        public short ControlTypeId { get; set; }

        public string DefaultValue { get; set; }
    }

    public class ValueSetter
    {
        public ValueSetter()
        {
            EntryIds = new Dictionary<string, long>();
        }

        /// <summary>the rows to change (head or entry rows, by key), each with its new organization</summary>
        public Dictionary<string, long> EntryIds { get; }

        /// <summary>the table of the base data allocations</summary>
        public string AllocateTableName { get; set; }

        public Context CTX { get; set; }

        /// <summary>re-points the base data fields of the data to the base data of its new organization; the form
        /// descriptions here declare no base data field, so a field given here is beyond the stand-in</summary>
        public void DealILookUpField(List<ILookUpField> lookUpFields, DynamicObject dataEntity, Context ctx, BusinessInfo businessInfo)
        {
            if (lookUpFields.Count > 0)
            {
                throw new NotSupportedException("base data fields are not described here: " + businessInfo.GetForm().Id);
            }
        }

        /// <summary>the same for item class fields</summary>
        public void DealWithItemClassField(List<ItemClassField> itemClassFields, DynamicObject dataEntity, Context ctx, BusinessInfo businessInfo)
        {
            if (itemClassFields.Count > 0)
            {
                throw new NotSupportedException("item class fields are not described here: " + businessInfo.GetForm().Id);
            }
        }

        /// <summary>sets the field on each row of the bill that EntryIds names</summary>
        public void SetValueAccConfig(BillInfo billInfo, OrgRefFieldConfig config)
        {
            Field field = billInfo.BusinessInfo.GetField(config.FieldKey);
            if (field == null)
            {
                return;
            }
            Entity entity = billInfo.BusinessInfo.Entrys.First(e => e.Fields.Contains(field));
            IEnumerable<DynamicObject> rows = entity == billInfo.BusinessInfo.Entrys[0]
                ? new[] { billInfo.DObj }
                : billInfo.DObj.DynamicObjectType.Properties.Where(p => p.CollectionItemType == entity.DynamicObjectType).SelectMany(p => (DynamicObjectCollection)billInfo.DObj[p.Name]);
            foreach (DynamicObject row in rows)
            {
                long orgId;
                if (EntryIds.TryGetValue(Convert.ToString(row["Id"]), out orgId))
                {
                    row[field.PropertyName] = config.ControlTypeId == 2 ? (object)orgId : config.DefaultValue;
                }
            }
        }
    }
}
