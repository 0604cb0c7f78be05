// Stand-in for the Kingdee BOS platform: the operation plug-in base, its event arguments and the operation result.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DynamicForm
{
    public interface IOperationResult
    {
        List<ValidationErrorInfo> ValidationErrors { get; }

        List<string> Messages { get; }

        bool IsSuccess { get; set; }
    }

    /// <summary>what an operation gave back: the errors of the refused entities and the messages</summary>
    public class OperationResult : IOperationResult
    {
        public OperationResult()
        {
            ValidationErrors = new List<ValidationErrorInfo>();
            Messages = new List<string>();
            IsSuccess = true;
        }

        public List<ValidationErrorInfo> ValidationErrors { get; }

        public List<string> Messages { get; }

        public bool IsSuccess { get; set; }
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn
{
    using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;

    /// <summary>
    /// The platform calls, in order: OnAddValidators (then each validator), BeginOperationTransaction,
    /// the operation itself, EndOperationTransaction, all in one transaction.
    /// </summary>
    public abstract class AbstractOperationServicePlugIn
    {
        public Context Context { get; set; }

        public BusinessInfo BusinessInfo { get; set; }

        public virtual void OnAddValidators(AddValidatorsEventArgs e)
        {
        }

        public virtual void BeginOperationTransaction(BeginOperationTransactionArgs e)
        {
        }

        public virtual void EndOperationTransaction(EndOperationTransactionArgs e)
        {
        }
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    public class AddValidatorsEventArgs
    {
        public AddValidatorsEventArgs()
        {
            Validators = new List<AbstractValidator>();
        }

        public List<AbstractValidator> Validators { get; }
    }

    public class BeginOperationTransactionArgs
    {
        public BeginOperationTransactionArgs(DynamicObject[] dataEntitys)
        {
            DataEntitys = dataEntitys;
        }

        public DynamicObject[] DataEntitys { get; }
    }

    public class EndOperationTransactionArgs
    {
        public EndOperationTransactionArgs(DynamicObject[] dataEntitys)
        {
            DataEntitys = dataEntitys;
        }

        public DynamicObject[] DataEntitys { get; }
    }
}
