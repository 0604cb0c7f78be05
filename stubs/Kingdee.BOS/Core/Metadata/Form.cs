// Stand-in for the Kingdee BOS platform: the form element of a form's description: its id, kind and key fields.
namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public class Form
    {
        public string Id { get; set; }

        /// <summary>the kind of form: 400 is base data</summary>
        public int ElementType { get; set; }

        public string CreateOrgFieldKey { get; set; }

        public string UseOrgFieldKey { get; set; }

        public string NumberFieldKey { get; set; }

        public string NameFieldKey { get; set; }

        /// <summary>the head table's primary key column</summary>
        public string PkFieldName { get; set; }

        public EnumPkFieldType PkFieldType { get; set; }

        /// <summary>the column that holds the key shared by the copies of base data (its master id)</summary>
        public string MasterPKFieldName { get; set; }
    }

    public enum EnumPkFieldType
    {
        String,
        Int,
        Long
    }
}
