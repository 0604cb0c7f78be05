// Stand-in for the Kingdee BOS platform: the factory of the platform's services, for a context.
namespace Kingdee.BOS.Contracts
{
    public static class ServiceFactory
    {
        public static T GetService<T>(Context ctx)
        {
            return ServiceHelper.GetService<T>();
        }

        public static IMetaDataService GetMetaDataService(Context ctx)
        {
            return ServiceHelper.GetService<IMetaDataService>();
        }

        public static IPermissionService GetPermissionService(Context ctx)
        {
            return ServiceHelper.GetService<IPermissionService>();
        }

        public static IPermissionInnerService GetPermissionInnerService(Context ctx)
        {
            return ServiceHelper.GetService<IPermissionInnerService>();
        }
    }
}
