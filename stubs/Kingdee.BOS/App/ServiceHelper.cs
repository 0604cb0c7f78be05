// Stand-in for the Kingdee BOS platform: the application's access to the platform's services.
namespace Kingdee.BOS.App
{
    public static class ServiceHelper
    {
        /// <summary>the service that the registry (Kingdee.BOS.Contracts.ServiceHelper) holds for the type</summary>
        public static T GetService<T>()
        {
            return Kingdee.BOS.Contracts.ServiceHelper.GetService<T>();
        }
    }
}
