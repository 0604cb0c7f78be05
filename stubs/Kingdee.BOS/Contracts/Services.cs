// Stand-in for the Kingdee BOS platform: the service contracts and the registry that serves them.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Permission.Objects;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App
{
    using Kingdee.BOS.Contracts;

    public static class ServiceHelper
    {
        /// <summary>
        /// One instance per contract, made when the class loads; the three allocation contracts
        /// each get a separate AllocationSettingService object, not one shared instance.
        /// </summary>
        private static readonly Dictionary<Type, object> Services = new Dictionary<Type, object>
        {
            { typeof(IPermissionService), new PermissionService() },
            { typeof(IPermissionInnerService), new PermissionInnerService() },
            { typeof(IMetaDataService), new MetaDataService() },
            { typeof(IViewService), new ViewService() },
            { typeof(ISaveService), new SaveService() },
            { typeof(IDeleteService), new DeleteService() },
            { typeof(IQueryService), new QueryService() },
            { typeof(Kingdee.BOS.Contracts.MessageSet.IMessageSetService), new MessageSetService() },
            { typeof(ITimeService), new TimeService() },
            { typeof(Kingdee.BOS.Contracts.BillCodeRule.IBillNoRepairService), new BillNoRepairService() },
            { typeof(Kingdee.BOS.Contracts.BillCodeRule.IBillNoRuleService), new BillNoRuleService() },
            { typeof(ISystemParameterService), new SystemParameterService() },
            { typeof(IBusinessFlowService), new BusinessFlowService() },
            { typeof(IUserParameterService), new UserParameterService() },
            { typeof(IStaffPostAboutService), new StaffPostAboutService() },
            { typeof(IBusinessDataService), new BusinessDataService() },
            { typeof(IAssistantDataService), new AssistantDataService() },
            { typeof(IOrganizationService), new OrganizationService() },
            { typeof(IDBService), new DBService() },
            { typeof(Kingdee.BOS.Contracts.BaseService.IAllocationSettingService), new AllocationSettingService() },
            { typeof(Kingdee.BOS.Contracts.BaseService.IAllocatedDataVerService), new AllocationSettingService() },
            { typeof(Kingdee.BOS.Contracts.BaseService.IAllocationTableService), new AllocationSettingService() },
            { typeof(Kingdee.BOS.Contracts.BaseService.IBaseDataService), new BaseDataService() },
            { typeof(Kingdee.BOS.Contracts.BaseService.IAllocationTaskService), new AllocationTaskService() }
        };

        /// <summary>the registered service, else the stand-in's one class that implements the contract</summary>
        public static T GetService<T>()
        {
            lock (Services)
            {
                object service;
                if (!Services.TryGetValue(typeof(T), out service))
                {
                    // A contract missing from the table is looked up once in this assembly: Single
                    // throws InvalidOperationException when no concrete class implements T or when
                    // more than one does, and the instance made is stored for later calls.
                    Type implementation = typeof(ServiceHelper).Assembly.GetTypes().Single(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface);
                    service = Activator.CreateInstance(implementation);
                    Services[typeof(T)] = service;
                }
                return (T)service;
            }
        }
    }
}

namespace Kingdee.BOS.Contracts
{
    public interface IPermissionService
    {
        List<UserType> AbtainUserType(Context ctx);

        List<Organization> GetUserAdminOrg(Context ctx);

        List<Role> GetRoleInfo(Context ctx, Role[] roles);

        DataRuleFilterObject LoadDataRuleFilter(Context ctx, DataRuleFilterParamenter paramenter);

        PermissionAuthResult FuncPermissionAuth(Context ctx, BusinessObject businessObject, string permissionItemId);

        void ClearRoleCache(Context ctx, List<string> roleIds);

        void ClearOrganizationCache(Context ctx, List<string> orgIds);

        void ClearUserCache(Context ctx, IEnumerable<string> userIds);
    }

    public interface IMetaDataService
    {
        FormMetadata Load(Context ctx, string formId, bool isLoadTemplate = true);

        bool IsExistMetaObjectType(Context ctx, string formId, int modelTypeSubId);

        FormMetadata CreateFormTemplate(Context ctx, int modelTypeSubId, ISV isv);

        void Save(Context ctx, FormMetadata metadata);

        void DeleteWarnObject(Context ctx, string formId, ISV isv);

        object LoadByModelTypeId(Context ctx, string id, int modelTypeId, bool isLoadTemplate = true);

        string CopyAndSaveIntegratedBill(Kingdee.BOS.Core.Objects.CreateIntegratedParam param);
    }

    public interface IViewService
    {
        DynamicObject[] Load(Context ctx, object[] pkArray, DynamicObjectType type);

        DynamicObject[] Load(Context ctx, string formId, List<SelectorItemInfo> selector, OQLFilter filter);

        DynamicObject LoadSingle(Context ctx, object pk, DynamicObjectType type, Kingdee.BOS.Orm.OperateOption option);

        DynamicObject LoadSingle(Context ctx, object pk, BusinessInfo businessInfo, OQLFilter filter);

        DynamicObject[] Load(Context ctx, BusinessInfo businessInfo, List<SelectorItemInfo> selectors, OQLFilter filter);

        DynamicObject[] Load(Context ctx, DynamicObjectType type, Kingdee.BOS.Core.SqlBuilder.QueryBuilderParemeter para);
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

