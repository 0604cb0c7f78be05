// Stand-in for the Kingdee BOS platform: the kind of a role (T_SEC_ROLE's attribute).
namespace Kingdee.BOS.Core.Permission
{
    public enum RoleAttribute
    {
        /// <summary>a branch administrator</summary>
        分部管理员 = 2
    }
}
