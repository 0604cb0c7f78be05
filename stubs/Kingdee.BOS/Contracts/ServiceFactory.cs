// Stand-in for the Kingdee BOS platform: the services by context, from the same registry as ServiceHelper.
namespace Kingdee.BOS.Contracts
{
    public static class ServiceFactory
    {
        public static T GetService<T>(Context ctx)
        {
            return ServiceHelper.GetService<T>();
        }

        public static IUserService GetUserService(Context ctx)
        {
            return GetService<IUserService>(ctx);
        }

        public static IDataCenterService GetDataCenterService(Context ctx)
        {
            return GetService<IDataCenterService>(ctx);
        }

        public static IUserXunTongService GetUserXunTongService(Context ctx)
        {
            return GetService<IUserXunTongService>(ctx);
        }

        public static ILogService GetLogService(Context ctx)
        {
            return GetService<ILogService>(ctx);
        }

        public static ITimeService GetTimeService(Context ctx)
        {
            return GetService<ITimeService>(ctx);
        }

        public static IUserParameterService GetUserParameterService(Context ctx)
        {
            return GetService<IUserParameterService>(ctx);
        }

        public static IMetaDataService GetMetaDataService(Context ctx)
        {
            return GetService<IMetaDataService>(ctx);
        }

        public static IViewService GetViewService(Context ctx)
        {
            return GetService<IViewService>(ctx);
        }

        public static ISaveService GetSaveService(Context ctx)
        {
            return GetService<ISaveService>(ctx);
        }
    }
}
