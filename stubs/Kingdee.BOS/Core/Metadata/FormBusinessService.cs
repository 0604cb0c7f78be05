// Stand-in for the Kingdee BOS platform: an app business service as a form's operation configures it.
namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public class FormBusinessService
    {
        public FormBusinessService()
        {
            IsEnabled = true;
        }

        public bool IsEnabled { get; set; }

        public bool IsForbidden { get; set; }

        public bool ImportDisabled { get; set; }

        public bool IsConvertForbidden { get; set; }
    }
}
