// Stand-in for the Kingdee BOS platform: the parameter of a status operation (Forbid, Enable, ...): the status it sets.
namespace Kingdee.BOS.Core.Metadata.StatusElement
{
    public class StatusConvertItem
    {
        /// <summary>the value that the operation writes to the status field (B: forbidden, A: enabled)</summary>
        public string ConvertStatusValue { get; set; }
    }
}
