// Stand-in for the Kingdee BOS platform: the columns of a batch allocation's entry of permission item groups.
namespace Kingdee.BOS.Core.Permission
{
    /// <summary>the property names of the group id and of its grant, revoke and forbid checks</summary>
    public class GroupDetailEntryCol
    {
        public string GroupId { get; set; }

        public string GroupYes { get; set; }

        public string GroupNo { get; set; }

        public string GroupForbid { get; set; }
    }
}
