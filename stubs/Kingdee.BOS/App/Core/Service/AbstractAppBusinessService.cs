// Stand-in for the Kingdee BOS platform: the app business service base, which an operation runs around its transaction.
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.Service
{
    /// <summary>
    /// The platform calls, in order: DoActionBeforeTransaction, then in the operation's transaction DoAction and
    /// DoActionBatch, and after it DoActionAfterTransaction.
    /// </summary>
    public abstract class AbstractAppBusinessService
    {
        public Context Context { get; set; }

        public BusinessInfo BusinessInfo { get; set; }

        public OperateOption Option { get; set; }

        public IOperationResult OperationResult { get; set; }

        /// <summary>the service's settings on the operation</summary>
        public FormBusinessService FormBusinessService { get; set; }

        public virtual void DoActionBeforeTransaction(AppServiceNoTransArgs e)
        {
        }

        public virtual void DoActionAfterTransaction(AppServiceNoTransArgs e)
        {
        }

        public virtual void DoAction(AppBusinessServiceArgs e)
        {
        }

        public virtual void DoActionBatch(AppBusinessServiceArgs e)
        {
        }
    }

    public class AppServiceNoTransArgs
    {
        public AppServiceNoTransArgs(DynamicObject[] dataEntities)
        {
            DataEntities = dataEntities;
        }

        public DynamicObject[] DataEntities { get; }
    }

    public class AppBusinessServiceArgs
    {
    }
}
