/*
 * Forbid/unforbid operation plug-in that copies the new status of base data into its allocation
 * records after the transaction. OnPreparePropertys has to run first, because it caches the org
 * property names and the form id used later and requests the org, number and name fields. After
 * the transaction, the option "Synchronous" chooses between two paths. When true, the status is
 * written directly through SyncAllocateStatus. Otherwise IOrganizationService.SyncAllocateStatuses
 * is called, and any failure is logged instead of being raised. Both paths first ask
 * HasNeedSyncAllocateData whether any allocation data exists and stop if none does.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.DataEntity;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Util;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.StatusElement;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Contracts.BaseService;
using Kingdee.BOS.Core.Metadata.FormOperation;
using Kingdee.BOS.SqlBuilder;
using Kingdee.BOS.SqlBuilder.Sqls;
using Kingdee.BOS.App.Core.BaseService;

namespace Kingdee.BOS.App.ServicePlugIn.Organization
{
    [Description("基础资料策略同步禁用服务插件")]
    public class BaseDataControlForbidenServicePlugIn : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// These hold the property names of the org fields, not their field keys, together with the
        /// form id. OnPreparePropertys fills them.
        /// </summary>
        string createOrgFieldKey;
        string useOrgFieldKey;
        int strategyType;
        string formId;

        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            // This assumes the form defines both a create-org and a use-org field, since the
            // fields GetField returns are dereferenced directly.
            createOrgFieldKey = this.BusinessInfo.GetField(this.BusinessInfo.GetForm().CreateOrgFieldKey).PropertyName;
            useOrgFieldKey = this.BusinessInfo.GetField(this.BusinessInfo.GetForm().UseOrgFieldKey).PropertyName;
            formId = this.BusinessInfo.GetForm().Id;
            IOrganizationService service = ServiceFactory.GetService<IOrganizationService>(this.Context);
            // The service is closed in finally, even when GetBaseDataType throws.
            try
            {
                strategyType = service.GetBaseDataType(this.Context, formId);
            }
            finally
            {
                ServiceFactory.CloseService(service);
            }
            // The field keys are requested here so that the org, number and name values are loaded
            // on the entities the operation processes.
            e.FieldKeys.Add(this.BusinessInfo.GetForm().CreateOrgFieldKey);
            e.FieldKeys.Add(this.BusinessInfo.GetForm().UseOrgFieldKey);
            e.FieldKeys.Add(this.BusinessInfo.GetForm().NumberFieldKey);
            e.FieldKeys.Add(this.BusinessInfo.GetForm().NameFieldKey);
            base.OnPreparePropertys(e);
        }
        
        public override void AfterExecuteOperationTransaction(AfterExecuteOperationTransaction e)
        {
            base.AfterExecuteOperationTransaction(e);
            if (e.DataEntitys == null || e.DataEntitys.Length == 0)
            {
                return;
            }
            IOrganizationService orgService = ServiceHelper.GetService<IOrganizationService>();
            // The operation parameter supplies ConvertStatusValue, the target status that both
            // paths write into the allocation records.
            var statusConvertOption = this.FormOperation.Parmeter as StatusConvertItem;
            bool isSynchronous = false;
            // A missing or false "Synchronous" variable falls through to the service path below.
            if (this.Option.TryGetVariableValue<bool>("Synchronous", out isSynchronous))
            {
                if (isSynchronous)
                {
                    string[] baseDataArr = e.DataEntitys.Select(t => t["Id"].ToString()).ToArray();
                    object[] baseDataIds = e.DataEntitys.Select(t => t["Id"]).ToArray();
                    //判断是否需要处理数据
                    bool hasAllocateData = orgService.HasNeedSyncAllocateData(this.Context, baseDataArr,
                        this.BusinessInfo.GetForm().Id, true);
                    if (!hasAllocateData)
                    {
                        return;
                    }
                    // The synchronous path writes the status straight to the allocation table,
                    // stamped with the current local time. It sits outside the try block, so its
                    // exceptions reach the caller.
                    SyncAllocateStatus syncAllocateStatus = new SyncAllocateStatus();
                    //异步传入的id和status肯定是全部一样的，因为是通过批量操作触发的
                    syncAllocateStatus.UpdateAllocateTable(baseDataIds, formId, this.Context, statusConvertOption.ConvertStatusValue,
                        DateTime.Now);
                    return;
                }            
            }
            // On this path exceptions are logged under "BAS" and swallowed, so a failed status
            // sync leaves the forbid operation itself successful.
            try
            {
                //获取基础资料内码数组
                string[] baseDataArr = e.DataEntitys.Select(t => t["Id"].ToString()).ToArray();
                //获取基础资料内码数组
                object[] baseDataIds = e.DataEntitys.Select(t => t["Id"]).ToArray();
                //判断是否需要处理数据
                bool hasAllocateData = orgService.HasNeedSyncAllocateData(this.Context, baseDataArr,
                    this.BusinessInfo.GetForm().Id);
                if (!hasAllocateData)
                {
                    return;
                }
                orgService.SyncAllocateStatuses(this.Context, baseDataIds, ResManager.LoadKDString("同步分配状态", "002006000004389", SubSystemType.BOS),
               statusConvertOption.ConvertStatusValue, this.BusinessInfo.GetForm().Id);
            }
            catch (Exception ex)
            {
                LoggerWithContext.Error(this.Context, "BAS", ResManager.LoadKDString("同步分配状态", "002006000004389", SubSystemType.BOS), ex);
            }

        }

        public override void BeforeExecuteOperationTransaction(BeforeExecuteOperationTransaction e)
        {
            // Only the base behavior runs before the transaction.
            base.BeforeExecuteOperationTransaction(e);
        }


    }
}
