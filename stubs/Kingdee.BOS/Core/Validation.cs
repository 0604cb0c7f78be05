// Stand-in for the Kingdee BOS platform: validators and the errors they report.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core
{
    /// <summary>a data entity as a validator sees it: the entity, its place in the operation and its bill number</summary>
    public class ExtendedDataEntity
    {
        public ExtendedDataEntity(DynamicObject dataEntity, int dataEntityIndex, int rowIndex)
        {
            DataEntity = dataEntity;
            DataEntityIndex = dataEntityIndex;
            RowIndex = rowIndex;
        }

        public DynamicObject DataEntity { get; }

        public int DataEntityIndex { get; }

        public int RowIndex { get; }

        public string BillNo { get; set; }

        public object this[string propertyName]
        {
            get { return DataEntity[propertyName]; }
            set { DataEntity[propertyName] = value; }
        }
    }
}

namespace Kingdee.BOS.Core.Validation
{
    public enum ErrorLevel
    {
        Error,
        Warning,
        FatalError,
        SysFatalError,
        SimpleWarning
    }

    public class ValidationErrorInfo
    {
        public ValidationErrorInfo(string displayToFieldKey, string billPKID, int dataEntityIndex, int rowIndex, string id, string message, string title, ErrorLevel level = ErrorLevel.Error)
        {
            DisplayToFieldKey = displayToFieldKey;
            BillPKID = billPKID;
            DataEntityIndex = dataEntityIndex;
            Message = message;
            Title = title;
            Level = level;
        }

        public ValidationErrorInfo(string displayToFieldKey, string billPKID, int dataEntityIndex, int rowIndex, string id, string message, string title)
            : this(displayToFieldKey, billPKID, dataEntityIndex, rowIndex, id, message, title, ErrorLevel.Error)
        {
        }

        public string DisplayToFieldKey { get; }

        public string BillPKID { get; }

        /// <summary>the place of the refused entity among those validated</summary>
        public int DataEntityIndex { get; }

        public string Message { get; }

        public string Title { get; }

        public ErrorLevel Level { get; set; }

        public ErrorLevel ErrorLevel
        {
            get { return Level; }
            set { Level = value; }
        }
    }

    public class ValidateContext
    {
        public ValidateContext(BusinessInfo businessInfo)
        {
            BusinessInfo = businessInfo;
            Errors = new List<KeyValuePair<DynamicObject, ValidationErrorInfo>>();
        }

        public BusinessInfo BusinessInfo { get; }

        /// <summary>the key of the running operation (Save, Delete, ...)</summary>
        public string OperationNumber { get; set; }

        public List<KeyValuePair<DynamicObject, ValidationErrorInfo>> Errors { get; }

        public void AddError(object dataEntity, ValidationErrorInfo errorInfo)
        {
            ExtendedDataEntity extended = dataEntity as ExtendedDataEntity;
            Errors.Add(new KeyValuePair<DynamicObject, ValidationErrorInfo>(extended != null ? extended.DataEntity : dataEntity as DynamicObject, errorInfo));
        }
    }

    public abstract class AbstractValidator
    {
        /// <summary>the entity whose rows are validated: FBillHead for the head</summary>
        public virtual string EntityKey { get; set; }

        /// <summary>the context of the operation, set by the platform before Validate</summary>
        public Context Context { get; set; }

        public abstract void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx);
    }
}
