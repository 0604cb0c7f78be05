/*
 * Starts asynchronous base-data allocation before the operation's transaction. It does this only
 * when the operation result so far has no errors, the business service is enabled and neither
 * forbidden nor disabled for import or conversion, the form's element type is 400, and the option
 * "IsSkipAllocateService" is not true. All of the saved data entities go to
 * IAllocationTaskService.StartAsyncTaskAllocateOperaction. The other overrides only call the base
 * class.
 */
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceFacade.KDServiceFx;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Core.Service;
using Kingdee.BOS.Contracts.BaseService;

namespace Kingdee.BOS.App.ServicePlugIn.Organization
{
    public class BaseDataAllcocteServicePlugIn : AbstractAppBusinessService
    {
        public override void DoActionBeforeTransaction(AppServiceNoTransArgs e)
        {
            base.DoActionBeforeTransaction(e);
            // Any failure already recorded in the operation result stops allocation, so failed
            // saves are never allocated.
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
            // Only forms whose element type is 400 are allocated; every other form type returns
            // here.
            if (form.ElementType != 400)
            {
                return;
            }
            bool isSkipAllocateService = false;
            // A missing variable behaves like false, so allocation runs unless the caller
            // explicitly sets the option to true.
            if (this.Option.TryGetVariableValue<bool>("IsSkipAllocateService", out isSkipAllocateService))
            {
                if (isSkipAllocateService)
                {
                    return;
                }
            }
           
            IAllocationTaskService service = ServiceFactory.GetService<IAllocationTaskService>(this.Context);
            //需要异步分配的任务
            service.StartAsyncTaskAllocateOperaction(this.Context, this.BusinessInfo, e.DataEntities);
        }

       

        public override void DoActionAfterTransaction(AppServiceNoTransArgs e)
        {
            base.DoActionAfterTransaction(e);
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
