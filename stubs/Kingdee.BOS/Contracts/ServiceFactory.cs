// Stand-in for the Kingdee BOS platform: the factory of the application server's services.
namespace Kingdee.BOS.Contracts
{
    public static class ServiceFactory
    {
        public static IViewService GetViewService(Context ctx)
        {
            return ServiceHelper.GetService<IViewService>();
        }
    }
}
