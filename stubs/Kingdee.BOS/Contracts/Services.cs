// Stand-in for the Kingdee BOS platform: the service contracts and the registry that serves them.
using System;
using System.Collections.Generic;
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
            { typeof(IDeleteService), new DeleteService() },
            { typeof(IStaffPostAboutService), new StaffPostAboutService() }
        };

        public static T GetService<T>()
        {
            return (T)Services[typeof(T)];
        }
    }

    public interface IPermissionService
    {
        List<UserType> AbtainUserType(Context ctx);

        List<Organization> GetUserAdminOrg(Context ctx);

        void ClearRoleCache(Context ctx, List<string> roleIds);
    }

    public interface IMetaDataService
    {
        FormMetadata Load(Context ctx, string formId, bool isLoadTemplate = true);
    }

    public interface IViewService
    {
        DynamicObject[] Load(Context ctx, object[] pkArray, DynamicObjectType type);

        /// <summary>the form's rows that the filter selects; the stand-in loads every field, whatever the selector</summary>
        DynamicObject[] Load(Context ctx, string formId, object selector, OQLFilter ofilter);
    }

    public interface ISaveService
    {
        IOperationResult Save(Context ctx, BusinessInfo businessInfo, DynamicObject[] dataEntities);
    }

    public interface IDeleteService
    {
        IOperationResult Delete(Context ctx, BusinessInfo businessInfo, object[] pkIds);
    }
}
