// Stand-in for the Kingdee BOS platform: the factory of the application services.
using Kingdee.BOS.App.Core;

namespace Kingdee.BOS.Contracts
{
    public static class ServiceFactory
    {
        /// <summary>
        /// The ctx argument is not used here: each call gets the one instance that ServiceHelper
        /// keeps for T, so all contexts share it.
        /// </summary>
        public static T GetService<T>(Context ctx)
        {
            return Kingdee.BOS.App.ServiceHelper.GetService<T>();
        }

        public static IMetaDataService GetMetaDataService(Context ctx)
        {
            return Kingdee.BOS.App.ServiceHelper.GetService<IMetaDataService>();
        }

        public static IAssistantDataService GetAssistantDataService(Context ctx)
        {
            return GetService<IAssistantDataService>(ctx);
        }

        public static ISaveService GetSaveService(Context ctx)
        {
            return Kingdee.BOS.App.ServiceHelper.GetService<ISaveService>();
        }

        public static IPermissionService GetPermissionService(Context ctx)
        {
            return Kingdee.BOS.App.ServiceHelper.GetService<IPermissionService>();
        }

        public static IPermissionInnerService GetPermissionInnerService(Context ctx)
        {
            return Kingdee.BOS.App.ServiceHelper.GetService<IPermissionInnerService>();
        }

        public static IViewService GetViewService(Context ctx)
        {
            return Kingdee.BOS.App.ServiceHelper.GetService<IViewService>();
        }

        public static ITimeService GetTimeService(Context ctx)
        {
            return Kingdee.BOS.App.ServiceHelper.GetService<ITimeService>();
        }

        public static IUserService GetUserService(Context ctx)
        {
            return Kingdee.BOS.App.ServiceHelper.GetService<IUserService>();
        }

        public static IDataCenterService GetDataCenterService(Context ctx)
        {
            return Kingdee.BOS.App.ServiceHelper.GetService<IDataCenterService>();
        }

        public static IUserXunTongService GetUserXunTongService(Context ctx)
        {
            return Kingdee.BOS.App.ServiceHelper.GetService<IUserXunTongService>();
        }

        public static ILogService GetLogService(Context ctx)
        {
            return Kingdee.BOS.App.ServiceHelper.GetService<ILogService>();
        }

        public static IUserParameterService GetUserParameterService(Context ctx)
        {
            return Kingdee.BOS.App.ServiceHelper.GetService<IUserParameterService>();
        }

        /// <summary>
        /// dbId is ignored; each call builds a new DCNewService.
        /// </summary>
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
