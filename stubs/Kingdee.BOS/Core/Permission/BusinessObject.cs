// Stand-in for the Kingdee BOS platform: a business object under permission control.
namespace Kingdee.BOS.Core.Permission
{
    public class BusinessObject
    {
        /// <summary>the object type's id (T_META_OBJECTTYPE.FID)</summary>
        public string Id { get; set; }
    }
}
