// Stand-in for the Kingdee BOS platform: the services of a context.
namespace Kingdee.BOS.Contracts
{
    public static class ServiceFactory
    {
        public static T GetService<T>(Context ctx)
        {
            return ServiceHelper.GetService<T>();
        }

        public static IAssistantDataService GetAssistantDataService(Context ctx)
        {
            return GetService<IAssistantDataService>(ctx);
        }
    }
}
