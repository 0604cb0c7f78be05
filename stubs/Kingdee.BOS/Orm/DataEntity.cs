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
                    _values[property.Name] = new DynamicObjectCollection(property.CollectionItemType, this);
                }
            }
        }

        public DynamicObjectType DynamicObjectType { get; }

        public DataEntityState DataEntityState { get; } = new DataEntityState();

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
    }

    public class DynamicObjectCollection : Collection<DynamicObject>
    {
        public DynamicObjectCollection()
        {
        }

        public DynamicObjectCollection(DynamicObjectType dynamicCollectionItemPropertyType, object parent)
        {
            DynamicCollectionItemPropertyType = dynamicCollectionItemPropertyType;
        }

        /// <summary>the type of the rows; null where the collection came from an input without a form</summary>
        public DynamicObjectType DynamicCollectionItemPropertyType { get; }
    }

    /// <summary>FromDatabase: the entity was read from, or stands in, its table</summary>
    public class DataEntityState
    {
        public bool FromDatabase { get; set; }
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

        /// <summary>the value converted to T; an unset value is T's default</summary>
        public T GetValue<T>(Kingdee.BOS.Orm.DataEntity.DynamicObject dataEntity)
        {
            object value = dataEntity[Name];
            return value == null ? default(T) : (T)System.Convert.ChangeType(value, typeof(T));
        }

        public void SetValue(Kingdee.BOS.Orm.DataEntity.DynamicObject dataEntity, object value)
        {
            dataEntity[Name] = value;
        }
    }
}
