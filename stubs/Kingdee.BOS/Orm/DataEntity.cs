// Stand-in for the Kingdee BOS platform: data entities (values by property name) and their types.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Orm.DataEntity
{
    public class DynamicObject
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(System.StringComparer.OrdinalIgnoreCase);

        public DynamicObject(DynamicObjectType dt)
        {
            DynamicObjectType = dt;
            foreach (DynamicProperty property in dt.Properties)
            {
                if (property.CollectionItemType != null)
                {
                    _values[property.Name] = new DynamicObjectCollection();
                }
            }
        }

        public DynamicObjectType DynamicObjectType { get; }

        /// <summary>a property that was never set reads as null</summary>
        public object this[string propertyName]
        {
            get
            {
                object value;
                return _values.TryGetValue(propertyName, out value) ? value : null;
            }
            set { _values[propertyName] = value; }
        }

        /// <summary>the value of the type's property at this place (0: the primary key)</summary>
        public object this[int index]
        {
            get { return this[DynamicObjectType.Properties[index].Name]; }
        }
    }

    public class DynamicObjectCollection : Collection<DynamicObject>
    {
    }
}

namespace Kingdee.BOS.Orm.Metadata.DataEntity
{
    /// <summary>the type of a data entity: its properties and, for a form's entity, its table</summary>
    public class DynamicObjectType
    {
        public DynamicObjectType(string name, string tableName = null)
        {
            Name = name;
            TableName = tableName;
            Properties = new List<DynamicProperty>();
        }

        public string Name { get; }

        /// <summary>the table that the entity is stored in; null where it has none</summary>
        public string TableName { get; }

        public List<DynamicProperty> Properties { get; }

        public DynamicProperty PrimaryKey { get; set; }

        public DynamicProperty RegisterProperty(string name, string columnName = null, DynamicObjectType collectionItemType = null)
        {
            DynamicProperty property = new DynamicProperty(name, columnName, collectionItemType);
            Properties.Add(property);
            return property;
        }
    }

    public class DynamicProperty
    {
        public DynamicProperty(string name, string columnName, DynamicObjectType collectionItemType)
        {
            Name = name;
            ColumnName = columnName;
            CollectionItemType = collectionItemType;
        }

        public string Name { get; }

        /// <summary>the column that the property is stored in; null where it has none. For an entry collection,
        /// the column of the entry's table that holds the key of its head.</summary>
        public string ColumnName { get; }

        /// <summary>for an entry collection, the type of its rows</summary>
        public DynamicObjectType CollectionItemType { get; }

        public object GetValue(Kingdee.BOS.Orm.DataEntity.DynamicObject dataEntity)
        {
            return dataEntity[Name];
        }
    }
}
