// Stand-in for the Kingdee BOS platform: a form's keys, key fields, name and link set, and the table of its head.
using Kingdee.BOS.Core.Metadata.EntityElement;

namespace Kingdee.BOS.Core.Metadata
{
    public enum EnumPkFieldType
    {
        Int,
        Uniqueidentifier,
        String,
        Long
    }

    /// <summary>a table of a form: the entity stored in it</summary>
    public class EntityTable
    {
        public EntityTable(Entity entity)
        {
            Entity = entity;
        }

        public Entity Entity { get; }
    }
}

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public class Form
    {
        public string Id { get; set; }

        /// <summary>the primary key column of the head's table</summary>
        public string PkFieldName { get; set; }

        public EnumPkFieldType PkFieldType { get; set; }

        /// <summary>the column that the copies of one base data record in several organizations share</summary>
        public string MasterPKFieldName { get; set; }

        public string NumberFieldKey { get; set; }

        public string NameFieldKey { get; set; }

        public string CreateOrgFieldKey { get; set; }

        public string UseOrgFieldKey { get; set; }

        public LocaleValue Name { get; set; }

        /// <summary>the kind of form (bill, base data, ...); the form descriptions here do not name it</summary>
        public int ElementType { get; set; }

        /// <summary>the link tables that tie a bill's rows to their source rows; null where the form has none</summary>
        public LinkTableSet LinkSet { get; set; }
    }
}
