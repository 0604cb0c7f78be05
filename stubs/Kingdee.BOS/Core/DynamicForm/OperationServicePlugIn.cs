// Stand-in for the Kingdee BOS platform: the operation plug-in base, its event arguments and the operation result.
using System.Collections.Generic;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DynamicForm
{
    public interface IOperationResult
    {
        List<ValidationErrorInfo> ValidationErrors { get; }

        List<string> Messages { get; }

        bool IsSuccess { get; set; }

        /// <summary>the result of each entity of the operation</summary>
        List<OperateResult> OperateResult { get; }

        object FuncResult { get; set; }
    }

    /// <summary>what an operation gave back: the errors of the refused entities and the messages</summary>
    public class OperationResult : IOperationResult
    {
        public OperationResult()
        {
            ValidationErrors = new List<ValidationErrorInfo>();
            Messages = new List<string>();
            IsSuccess = true;
            OperateResult = new List<OperateResult>();
        }

        public List<OperateResult> OperateResult { get; }

        public object FuncResult { get; set; }

        public List<ValidationErrorInfo> ValidationErrors { get; }

        public List<string> Messages { get; }

        public bool IsSuccess { get; set; }
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn
{
    using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;

    /// <summary>
    /// The platform calls, in order: OnPreparePropertys, OnAddValidators (then each validator),
    /// BeforeExecuteOperationTransaction, then in one transaction BeginOperationTransaction, the operation itself,
    /// EndOperationTransaction, and after it AfterExecuteOperationTransaction.
    /// </summary>
    public abstract class AbstractOperationServicePlugIn
    {
        public Context Context { get; set; }

        public BusinessInfo BusinessInfo { get; set; }

        public FormOperation FormOperation { get; set; }

        public OperateOption Option { get; set; }

        public IOperationResult OperationResult { get; set; }

        /// <summary>the platform hands the plug-in the result of the operation before OnPreparePropertys</summary>
        public virtual void InitializeOperationResult(IOperationResult result)
        {
        }

        public virtual void OnPrepareOperationServiceOption(OnPrepareOperationServiceEventArgs e)
        {
        }

        public virtual void OnPreparePropertys(PreparePropertysEventArgs e)
        {
        }

        public virtual void OnAddValidators(AddValidatorsEventArgs e)
        {
        }

        public virtual void BeforeExecuteOperationTransaction(BeforeExecuteOperationTransaction e)
        {
        }

        public virtual void BeginOperationTransaction(BeginOperationTransactionArgs e)
        {
        }

        /// <summary>in the save operation, before it writes the data entities</summary>
        public virtual void BeforeDoSaveExecute(BeforeDoSaveExecuteEventArgs e)
        {
        }

        public virtual void EndOperationTransaction(EndOperationTransactionArgs e)
        {
        }

        public virtual void AfterExecuteOperationTransaction(AfterExecuteOperationTransaction e)
        {
        }
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    /// <summary>the fields that the operation's entities must carry</summary>
    public class PreparePropertysEventArgs
    {
        public PreparePropertysEventArgs()
        {
            FieldKeys = new List<string>();
        }

        public List<string> FieldKeys { get; }
    }

    /// <summary>before the transaction: a plug-in may cancel the operation, with a message</summary>
    public class BeforeExecuteOperationTransaction
    {
        public BeforeExecuteOperationTransaction(ExtendedDataEntity[] selectedRows)
        {
            SelectedRows = selectedRows;
        }

        public ExtendedDataEntity[] SelectedRows { get; }

        public DynamicObject[] DataEntitys
        {
            get { return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(SelectedRows, r => r.DataEntity)); }
        }

        public bool Cancel { get; set; }

        public string CancelMessage { get; set; }
    }

    public class AfterExecuteOperationTransaction
    {
        public AfterExecuteOperationTransaction(DynamicObject[] dataEntitys)
        {
            DataEntitys = dataEntitys;
        }

        public DynamicObject[] DataEntitys { get; }
    }

    public class AddValidatorsEventArgs
    {
        public AddValidatorsEventArgs()
        {
            Validators = new List<AbstractValidator>();
        }

        public List<AbstractValidator> Validators { get; }
    }

    /// <summary>the data entities of the operation, inside its transaction</summary>
    public class OperationTransactionArgs
    {
        public OperationTransactionArgs(DynamicObject[] dataEntitys)
        {
            DataEntitys = dataEntitys;
        }

        public DynamicObject[] DataEntitys { get; }

        /// <summary>a plug-in stops the operation: the transaction is rolled back</summary>
        public bool CancelOperation { get; set; }
    }

    public class BeginOperationTransactionArgs : OperationTransactionArgs
    {
        public BeginOperationTransactionArgs(DynamicObject[] dataEntitys) : base(dataEntitys)
        {
        }
    }

    public class EndOperationTransactionArgs : OperationTransactionArgs
    {
        public EndOperationTransactionArgs(DynamicObject[] dataEntitys) : base(dataEntitys)
        {
        }
    }
}

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    /// <summary>the operation being run: its key (Save, Delete, Audit, ...) and its id</summary>
    public class FormOperation
    {
        public string Operation { get; set; }

        public long OperationId { get; set; }

        public const long Operation_Audit = 1L;

        public const long Operation_UnAudit = 26L;

        /// <summary>whether the operation writes the operation log</summary>
        public bool WriteOperateLog { get; set; }

        /// <summary>the operation's parameter, e.g. the status that a status operation sets</summary>
        public object Parmeter { get; set; }
    }
}

namespace Kingdee.BOS.Orm
{
    /// <summary>the options of one operation: named values that its plug-ins pass on to each other</summary>
    public class OperateOption
    {
        private readonly Dictionary<string, object> _variables = new Dictionary<string, object>();

        public static OperateOption Create()
        {
            return new OperateOption();
        }

        public void SetVariableValue(string name, object value)
        {
            _variables[name] = value;
        }

        public bool TryGetVariableValue<T>(string name, out T value)
        {
            object stored;
            bool found = _variables.TryGetValue(name, out stored) && stored is T;
            value = found ? (T)stored : default(T);
            return found;
        }
    }
}
