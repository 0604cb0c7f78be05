// Stand-in for the Kingdee BOS platform: the model of a business flow (业务运营流程) that the business flow service saves.
namespace Kingdee.BOS.Core.BusinessFlow.Extend
{
    public enum EnableStatus
    {
        Enable,
        Disable
    }

    public enum BusinessStatus
    {
        Draft,
        Published
    }

    public class BusinessflowModel
    {
        public string Id { get; set; }

        public LocaleValue Name { get; set; }

        public LocaleValue Description { get; set; }

        public string Number { get; set; }

        public string ObjectTypeId { get; set; }

        public string DesignerXml { get; set; }

        public EnableStatus EnableStatus { get; set; }

        public BusinessStatus Status { get; set; }
    }
}
