// Stand-in for the Kingdee BOS platform: the service factory, serving from the same registry as ServiceHelper.
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.Contracts
{
    public static class ServiceFactory
    {
        public static T GetService<T>(Context ctx)
        {
            return ServiceHelper.GetService<T>();
        }

        public static IViewService GetViewService(Context ctx)
        {
            return ServiceHelper.GetService<IViewService>();
        }

        public static IMetaDataService GetMetaDataService(Context ctx)
        {
            return ServiceHelper.GetService<IMetaDataService>();
        }

        public static ISaveService GetSaveService(Context ctx)
        {
            return ServiceHelper.GetService<ISaveService>();
        }
    }
}
