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
            { typeof(IOrganizationService), new OrganizationService() },
            { typeof(IDBService), new DBService() },
            { typeof(Kingdee.BOS.Contracts.BaseService.IAllocationSettingService), new AllocationSettingService() },
            { typeof(Kingdee.BOS.Contracts.BaseService.IAllocatedDataVerService), new AllocationSettingService() },
            { typeof(Kingdee.BOS.Contracts.BaseService.IAllocationTableService), new AllocationSettingService() },
            { typeof(Kingdee.BOS.Contracts.BaseService.IBaseDataService), new BaseDataService() },
            { typeof(Kingdee.BOS.Contracts.BaseService.IAllocationTaskService), new AllocationTaskService() }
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

        void ClearOrganizationCache(Context ctx, List<string> orgIds);
    }

    public interface IMetaDataService
    {
        FormMetadata Load(Context ctx, string formId, bool isLoadTemplate = true);

        string CopyAndSaveIntegratedBill(Kingdee.BOS.Core.Objects.CreateIntegratedParam param);
    }

    public interface IViewService
    {
        DynamicObject[] Load(Context ctx, object[] pkArray, DynamicObjectType type);
    }

    public interface ISaveService
    {
        IOperationResult Save(Context ctx, BusinessInfo businessInfo, DynamicObject[] dataEntities);

        IOperationResult Save(Context ctx, DynamicObject[] dataEntities);
    }

    public interface IDeleteService
    {
        IOperationResult Delete(Context ctx, BusinessInfo businessInfo, object[] pkIds);
    }
}
