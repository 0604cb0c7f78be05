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
    }
}
