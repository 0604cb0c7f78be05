// Stand-in for the Kingdee BOS platform: the description of a form: its entities (head and entries) and fields.
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata
{
    public class FormMetadata
    {
        public FormMetadata(BusinessInfo businessInfo)
        {
            BusinessInfo = businessInfo;
        }

        public BusinessInfo BusinessInfo { get; }
    }

    public class BusinessInfo
    {
        private readonly string _formId;

        public BusinessInfo(List<Entity> entrys, string billNoFieldKey, string formId = null)
        {
            Entrys = entrys;
            BillNoFieldKey = billNoFieldKey;
            _formId = formId;
        }

        /// <summary>the head entity first, then the entries</summary>
        public List<Entity> Entrys { get; }

        public string BillNoFieldKey { get; }

        public Field GetField(string key)
        {
            return Entrys.SelectMany(e => e.Fields).FirstOrDefault(f => string.Equals(f.Key, key, System.StringComparison.OrdinalIgnoreCase));
        }

        public Field GetBillNoField()
        {
            return BillNoFieldKey == null ? null : GetField(BillNoFieldKey);
        }

        public DynamicObjectType GetDynamicObjectType()
        {
            return Entrys[0].DynamicObjectType;
        }

        /// <summary>the form: its id and the primary key column of its head</summary>
        public Form GetForm()
        {
            return new Form { Id = _formId, PkFieldName = Entrys[0].DynamicObjectType.PrimaryKey.ColumnName };
        }

        /// <summary>the fields of all entities, head first</summary>
        public List<Field> GetFieldList()
        {
            return Entrys.SelectMany(e => e.Fields).ToList();
        }
    }
}

namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public class Entity
    {
        public Entity(string key, DynamicObjectType dynamicObjectType)
        {
            Key = key;
            DynamicObjectType = dynamicObjectType;
            Fields = new List<Field>();
        }

        public string Key { get; }

        public DynamicObjectType DynamicObjectType { get; }

        public List<Field> Fields { get; }

        public LocaleValue Name { get; set; }

        /// <summary>the entity's place in the form, the head being 0</summary>
        public int Seq { get; set; }
    }
}

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public class Form
    {
        public string Id { get; set; }

        public string PkFieldName { get; set; }
    }
}

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class Field
    {
        public Field(string key, DynamicProperty dynamicProperty)
        {
            Key = key;
            DynamicProperty = dynamicProperty;
        }

        public string Key { get; }

        public DynamicProperty DynamicProperty { get; }

        public Entity Entity { get; set; }

        public LocaleValue Name { get; set; }

        /// <summary>the field's place in its entity's list</summary>
        public int ListTabIndex { get; set; }
    }
}
