// Stand-in for the Kingdee BOS platform: the factory of the platform's services, by context.
namespace Kingdee.BOS.Contracts
{
    public static class ServiceFactory
    {
        public static IPermissionService GetPermissionService(Context ctx)
        {
            return ServiceHelper.GetService<IPermissionService>();
        }

        public static IMetaDataService GetMetaDataService(Context ctx)
        {
            return ServiceHelper.GetService<IMetaDataService>();
        }
    }
}
