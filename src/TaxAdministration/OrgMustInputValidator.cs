/*
 * Rejects, at Error level, any entity whose TaxOrgEntry collection has no rows. The title is the
 * localized enable prefix followed by the bill number. The two static AddMsg overloads build the
 * ValidationErrorInfo. The short one uses the bill-number field when no field key is given and
 * uses the entity's Id as the error id, then calls the full one, which records the error against
 * the entity's DataEntity.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System.ComponentModel;

namespace Kingdee.BOS.App.ServicePlugIn.TaxAdministration
{
    /// <summary>
    /// 组织必填校验器
    /// </summary>
    [Description("组织必填")]
    public class OrgMustInputValidator : AbstractValidator
    {
        /// <summary>
        /// 逐个校验数据包
        /// </summary>
        /// <param name="dataEntities"></param>
        /// <param name="validateContext"></param>
        /// <param name="ctx"></param>
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            // A null dataEntities array throws here; an empty one adds no errors.
            foreach (ExtendedDataEntity dataEntity in dataEntities)
            {
                ValidateSingle(dataEntity, validateContext, ctx);
            }
        }

        /// <summary>
        /// 组织范围不能为空
        /// </summary>
        private void ValidateSingle(ExtendedDataEntity dataEntity, ValidateContext validateContext, Context ctx)
        {
            // The cast expects a DynamicObjectCollection, and a null collection makes the Count
            // check throw NullReferenceException.
            DynamicObjectCollection orgEntries = (DynamicObjectCollection)dataEntity["TaxOrgEntry"];
            if (orgEntries.Count == 0)
            {
                string msg = ResManager.LoadKDString("数据范围/组织范围为空，不能启用。", "002006000003840", SubSystemType.BOS);
                string title = ResManager.LoadKDString("启用：", "002006000003852", SubSystemType.BOS) + dataEntity.BillNo;
                // The empty field key makes the short AddMsg overload place the message on the
                // bill-number field.
                AddMsg(validateContext, dataEntity, title, msg, "", ErrorLevel.Error);
            }
        }

        /// <summary>
        /// 添加校验信息，未指定字段时显示到单据编号字段
        /// </summary>
        public static void AddMsg(ValidateContext validateContext, ExtendedDataEntity entity, string title, string msg, string displayToFieldKey = "", ErrorLevel errorLevel = ErrorLevel.Error)
        {
            // Null, empty and whitespace-only keys all fall back to the bill-number field key.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(displayToFieldKey))
            {
                displayToFieldKey = validateContext.BusinessInfo.GetBillNoField().Key;
            }
            // The Id is converted with ToString, so an entity without an Id throws before any
            // error is recorded.
            AddMsg(validateContext, entity, displayToFieldKey, entity["Id"].ToString(), title, msg, errorLevel);
        }

        /// <summary>
        /// 添加校验信息
        /// </summary>
        public static void AddMsg(ValidateContext validateContext, ExtendedDataEntity entity, string displayToFieldKey, string id, string title, string msg, ErrorLevel errorLevel = ErrorLevel.Error)
        {
            // The constructor arguments go in this order: field key, the entity's own Id, entity
            // and row indices, the id argument, message, title and level, so msg comes before
            // title.
            ValidationErrorInfo errorInfo = new ValidationErrorInfo(displayToFieldKey, entity.DataEntity["Id"].ToString(), entity.DataEntityIndex, entity.RowIndex, id, msg, title, errorLevel);
            validateContext.AddError(entity.DataEntity, errorInfo);
        }
    }
}
