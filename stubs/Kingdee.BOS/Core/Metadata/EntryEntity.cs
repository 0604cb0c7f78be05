// Stand-in for the Kingdee BOS platform: an entry entity of a form (rows under the head) and a sub-entry (rows under an entry's rows).
using System.Collections.Generic;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public class EntryEntity : Entity
    {
        public EntryEntity(string key, DynamicObjectType dynamicObjectType) : base(key, dynamicObjectType)
        {
            ChildEntitys = new List<SubEntryEntity>();
        }

        /// <summary>the primary key column of the entry's table</summary>
        public string EntryPkFieldName
        {
            get { return DynamicObjectType.PrimaryKey.ColumnName; }
        }

        /// <summary>the sub-entries under this entry's rows</summary>
        public List<SubEntryEntity> ChildEntitys { get; }
    }

    public class SubEntryEntity : EntryEntity
    {
        public SubEntryEntity(string key, DynamicObjectType dynamicObjectType) : base(key, dynamicObjectType)
        {
        }
    }
}
