// Stand-in for the Kingdee BOS platform: the factory of the platform's services, for a context; it serves what ServiceHelper serves.
namespace Kingdee.BOS.Contracts
{
    public static class ServiceFactory
    {
        public static T GetService<T>(Context ctx)
        {
            return ServiceHelper.GetService<T>();
        }

        /// <summary>gives a service back; nothing to free here</summary>
        public static void CloseService(object service)
        {
        }
    }
}
