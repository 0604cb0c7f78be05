// Stand-in for the Kingdee BOS platform: constants of the forms.
namespace Kingdee.BOS.Core
{
    public static class FormConst
    {
        public const long AdministratorID = Kingdee.BOS.App.Core.PermissionService.AdministratorId;

        public const string SubSystem_SysSetting = "SysSetting";
    }
}
