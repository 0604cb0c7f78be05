// Stand-in for the Kingdee BOS platform: the service contracts and the registry that serves them.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Contracts
{
    public static class ServiceHelper
    {
        private static readonly Dictionary<Type, object> Services = new Dictionary<Type, object>
        {
            { typeof(IPermissionService), new PermissionService() },
            { typeof(IMetaDataService), new MetaDataService() },
            { typeof(IViewService), new ViewService() },
            { typeof(ISaveService), new SaveService() },
            { typeof(IDeleteService), new DeleteService() }
        };

        /// <summary>the registered service, else the stand-in's one class that implements the contract</summary>
        public static T GetService<T>()
        {
            lock (Services)
            {
                object service;
                if (!Services.TryGetValue(typeof(T), out service))
                {
                    Type implementation = typeof(ServiceHelper).Assembly.GetTypes().Single(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface);
                    service = Activator.CreateInstance(implementation);
                    Services[typeof(T)] = service;
                }
                return (T)service;
            }
        }
    }

    public interface IPermissionService
    {
        List<UserType> AbtainUserType(Context ctx);

        List<Organization> GetUserAdminOrg(Context ctx);

        void ClearUserCache(Context ctx, IEnumerable<string> userIds);

        void ClearRoleCache(Context ctx, IEnumerable<string> roleIds);
    }

    public interface IMetaDataService
    {
        FormMetadata Load(Context ctx, string formId, bool isLoadTemplate = true);
    }

    public interface IViewService
    {
        DynamicObject[] Load(Context ctx, object[] pkArray, DynamicObjectType type);

        DynamicObject[] Load(Context ctx, DynamicObjectType type, Kingdee.BOS.Core.SqlBuilder.QueryBuilderParemeter para);

        DynamicObject[] Load(Context ctx, BusinessInfo businessInfo, List<Kingdee.BOS.Core.Metadata.SelectorItemInfo> selector, Kingdee.BOS.Core.Metadata.OQLFilter filter);

        DynamicObject[] Load(Context ctx, string formId, List<Kingdee.BOS.Core.Metadata.SelectorItemInfo> selector, Kingdee.BOS.Core.Metadata.OQLFilter filter);

        DynamicObject LoadSingle(Context ctx, object pk, DynamicObjectType type, Kingdee.BOS.Orm.OperateOption option);
    }

    public interface ISaveService
    {
        IOperationResult Save(Context ctx, BusinessInfo businessInfo, DynamicObject[] dataEntities);

        IOperationResult Save(Context ctx, DynamicObject[] dataEntities);

        IOperationResult Save(Context ctx, BusinessInfo businessInfo, DynamicObject[] dataEntities, Kingdee.BOS.Orm.OperateOption option, string operationNumber);
    }

    public interface IDeleteService
    {
        IOperationResult Delete(Context ctx, BusinessInfo businessInfo, object[] pkIds);
    }
}
