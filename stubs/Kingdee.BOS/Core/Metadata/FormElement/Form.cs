// Stand-in for the Kingdee BOS platform: a form: its id, name and kind.
namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public class Form
    {
        public string Id { get; set; }

        public LocaleValue Name { get; set; }

        /// <summary>the kind of form (bill, base data, ...); the form descriptions here do not name it</summary>
        public int ElementType { get; set; }
    }
}
