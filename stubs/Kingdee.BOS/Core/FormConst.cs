// Stand-in for the Kingdee BOS platform: constants of the forms.
namespace Kingdee.BOS.Core
{
    public static class FormConst
    {
        /// <summary>the administrator's user id</summary>
        public const long AdministratorID = Kingdee.BOS.App.Core.PermissionService.AdministratorId;
    }
}
