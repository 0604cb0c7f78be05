// Stand-in for the Kingdee BOS platform: the form element of a form's description: its name and its link set.
namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public class Form
    {
        public string Id { get; set; }

        /// <summary>the primary key column of the form's head</summary>
        public string PkFieldName { get; set; }

        public LocaleValue Name { get; set; }

        /// <summary>the link tables that tie a bill's rows to their source rows; null where the form has none</summary>
        public LinkTableSet LinkSet { get; set; }
    }
}
