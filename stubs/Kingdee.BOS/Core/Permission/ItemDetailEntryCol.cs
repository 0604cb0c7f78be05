// Stand-in for the Kingdee BOS platform: the columns of a batch allocation's entry of permission items.
namespace Kingdee.BOS.Core.Permission
{
    /// <summary>the property names of the permission item id and of its grant, revoke and forbid checks</summary>
    public class ItemDetailEntryCol
    {
        public string ItemId { get; set; }

        public string ItemYes { get; set; }

        public string ItemNo { get; set; }

        public string ItemForbid { get; set; }
    }
}
