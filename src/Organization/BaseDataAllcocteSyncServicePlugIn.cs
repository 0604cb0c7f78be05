/*
 * Starts synchronous allocation after the operation's transaction, and only for records whose
 * create organization equals their use organization. The same guards as
 * BaseDataAllcocteServicePlugIn come first: a successful result, an enabled service, element type
 * 400 and no skip option. The form's create-org and use-org field keys are then resolved to
 * property names. The records that qualify are collected and passed in one call to
 * IAllocationTaskService.StartAsyncTaskSyncOperaction, and the service is then closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceFacade.KDService;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.App.Core.Service;
using Kingdee.BOS.Contracts.BaseService;

namespace Kingdee.BOS.App.ServicePlugIn.Organization
{
    public class BaseDataAllcocteSyncServicePlugIn : AbstractAppBusinessService
    {
        public override void DoActionBeforeTransaction(AppServiceNoTransArgs e)
        {
            base.DoActionBeforeTransaction(e);

        }

        public override void DoActionAfterTransaction(AppServiceNoTransArgs e)
        {
            base.DoActionAfterTransaction(e);
            // This runs after the transaction, so only data whose save has already committed is
            // considered, and a failed result stops here.
            var isSuccess = ValidationErrorUtils.CheckOperationResultIsSuccessed(OperationResult as OperationResult);

            if (!isSuccess)
            {
                return;
            }

            if (FormBusinessService.ImportDisabled)
            {
                return;
            }
            if (FormBusinessService.IsConvertForbidden)
            {
                return;
            }

            if (!FormBusinessService.IsEnabled)
            {
                return;
            }

            if (FormBusinessService.IsForbidden)
            {
                return;
            }

            Form form = BusinessInfo.GetForm();
            if (form == null)
            {
                return;
            }
            if (form.ElementType != 400)
            {
                return;
            }
            //跳过分配
            bool isSkipAllocateService = false;
            // When "IsSkipAllocateService" is absent it counts as false; only an explicit true
            // skips allocation.
            if (this.Option.TryGetVariableValue<bool>("IsSkipAllocateService", out isSkipAllocateService))
            {
                if (isSkipAllocateService)
                {
                    return;
                }
            }
            //创建组织字段
            string createOrgFieldKey = form.CreateOrgFieldKey;
            //使用组织字段
            string userOrgFieldKey = form.UseOrgFieldKey;
            // A form without both a create-org and a use-org field has nothing to compare, so no
            // allocation happens.
            if (StringUtils.IsEmpty(createOrgFieldKey) || StringUtils.IsEmpty(userOrgFieldKey))
            {
                return;
            }
            Field createOrgField = BusinessInfo.GetField(createOrgFieldKey);
            Field userOrgField = BusinessInfo.GetField(userOrgFieldKey);
            if (createOrgField == null || userOrgField == null)
            {
                return;
            }
            // Entities are indexed by property name rather than by field key, so the names are
            // taken from the resolved fields.
            string creatOrgFiledName = createOrgField.PropertyName;
            string userOrgFieldName = userOrgField.PropertyName;

            //需要同步分配处理的数据
            List<DynamicObject> syncAllocateDataEntities = new List<DynamicObject>();

            foreach (DynamicObject entity in e.DataEntities)
            {
                // Entities that lack either property are skipped rather than causing an indexer
                // failure.
                bool isValid = DynamicObjectUtils.Contains(entity, creatOrgFiledName) && DynamicObjectUtils.Contains(entity, userOrgFieldName);

                if (!isValid)
                {
                    continue;
                }

                object createOrg = entity[creatOrgFiledName];
                object userOrg = entity[userOrgFieldName];

                // The two stored values are compared with object.Equals. A null on either side
                // excludes the record, and only records whose create and use organizations match
                // are allocated synchronously.
                if (createOrg != null && userOrg != null && createOrg.Equals(userOrg))
                {
                    syncAllocateDataEntities.Add(entity);
                }
            }

            // If no record qualifies, the allocation service is never requested.
            if (ListUtils.IsEmpty(syncAllocateDataEntities))
            {
                return;
            }
            
            DynamicObject[] syncAllocateDynObjs = syncAllocateDataEntities.ToArray();

            IAllocationTaskService service = ServiceFactory.GetService<IAllocationTaskService>(this.Context);
            //需要异步分配的任务
            service.StartAsyncTaskSyncOperaction(this.Context, this.BusinessInfo, syncAllocateDynObjs);
            // The service is closed right after the task is started, and the call's result is not
            // awaited or checked.
            ServiceFactory.CloseService(service);
        }

        public override void DoAction(AppBusinessServiceArgs e)
        {
            base.DoAction(e);
        }

        public override void DoActionBatch(AppBusinessServiceArgs e)
        {
            base.DoActionBatch(e);
        }
    }
}
