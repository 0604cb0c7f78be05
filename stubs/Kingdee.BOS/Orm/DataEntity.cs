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
            if (dt.PrimaryKey != null)
            {
                // the key of an entity that is not saved yet
                _values[dt.PrimaryKey.Name] = 0L;
            }
            foreach (DynamicProperty property in dt.Properties)
            {
                if (property.CollectionItemType != null)
                {
                    _values[property.Name] = new DynamicObjectCollection(property.CollectionItemType);
                }
            }
        }

        public DynamicObjectType DynamicObjectType { get; }

        public DynamicObjectType GetDataEntityType()
        {
            return DynamicObjectType;
        }

        /// <summary>whether the entity's type has the property</summary>
        public bool Contains(string propertyName)
        {
            return DynamicObjectType.Properties.ContainsKey(propertyName);
        }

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

        /// <summary>the value of the type's property at this place</summary>
        public object this[int index]
        {
            get { return this[DynamicObjectType.Properties[index].Name]; }
        }

        public bool TryGetValue(string propertyName, out object value)
        {
            value = this[propertyName];
            return Contains(propertyName);
        }
    }

    public class DynamicObjectCollection : Collection<DynamicObject>
    {
        public DynamicObjectCollection(DynamicObjectType itemType = null)
        {
            DynamicCollectionItemPropertyType = itemType;
        }

        /// <summary>the rows of an entity's entry (the parent is not kept)</summary>
        public DynamicObjectCollection(DynamicObjectType itemType, object parent) : this(itemType)
        {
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
            Properties = new DynamicPropertyCollection();
        }

        public string Name { get; }

        /// <summary>the table that the entity is stored in; null where it has none</summary>
        public string TableName { get; }

        public DynamicPropertyCollection Properties { get; }

        public DynamicProperty PrimaryKey { get; set; }

        public DynamicProperty RegisterProperty(string name, string columnName = null, DynamicObjectType collectionItemType = null)
        {
            DynamicProperty property = new DynamicProperty(name, columnName, collectionItemType);
            Properties.Add(property);
            return property;
        }
    }

    public interface IDataEntityPropertyCollection
    {
        bool ContainsKey(string name);
    }

    public class DynamicPropertyCollection : List<DynamicProperty>, IDataEntityPropertyCollection
    {
        public bool ContainsKey(string name)
        {
            return Exists(p => string.Equals(p.Name, name, System.StringComparison.OrdinalIgnoreCase));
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

        /// <summary>for a base data field, the form of the referenced object, whose key the property {Name}_Id holds</summary>
        public string ReferenceFormId { get; set; }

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
