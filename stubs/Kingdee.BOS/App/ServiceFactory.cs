// Stand-in for the Kingdee BOS platform: the factory of the application services.
using Kingdee.BOS.App.Core;
using Kingdee.BOS.Contracts;

namespace Kingdee.BOS.App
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

        public static IViewService GetViewService(Context ctx)
        {
            return ServiceHelper.GetService<IViewService>();
        }

        public static ITimeService GetTimeService(Context ctx)
        {
            return ServiceHelper.GetService<ITimeService>();
        }

        public static IDCNewService GetDCNewService(string dbId)
        {
            return new DCNewService();
        }

        /// <summary>the services here hold nothing to release</summary>
        public static void CloseService(object service)
        {
        }
    }
}
