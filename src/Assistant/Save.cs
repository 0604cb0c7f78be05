/*
 * Save operation plugin for assistant data. Before saving, it registers two header-level
 * validators, one that checks for duplicate names and one that checks for duplicate codes. After
 * the transaction, it clears the business-data cache for the referenced assistant types, the
 * factor combo cache and two flex-item caches. Each validator calls the assistant data service
 * once per entity and adds at most one error per entity. A name conflict becomes either a warning
 * or an error depending on the service's return code.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Kingdee.BOS.App.Core.Validation;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Core;
using Kingdee.BOS.Resource;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.ServicePlugIn.Assistant
{
    /// <summary>
    /// 辅助资料保存操作服务插件
    /// </summary>
    [HotUpdate]
    public class Save : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// Clearing runs after the transaction ends, so cache entries are cleared only once the
        /// data has been written.
        /// </summary>
        [Description("辅助资料保存操作服务插件")]
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            var bds = ServiceHelper.GetService<IBusinessDataService>();
            // Entities with a null FId are skipped, and the Id of each referenced FId object is
            // taken from FId_Id. The sequence is passed lazily to ClearCache.
            var ids = e.DataEntitys.Where(p=>p["FId"]!=null).Select(p => p["FId_Id"]);
            bds.ClearCache(this.Context, AssistantData.AssistantDataType, ids);

            //清除统一维度组合属性的组合页面
            AssistantClearCacheServicePlugIn.ClearFactorInfor(this.Context);
            // This clears the two flex views as well as the assistant-data cache.
            ClearFlexCache(this.Context);
            base.EndOperationTransaction(e);
        }

        /// <summary>
        /// 添加服务端校验器
        /// </summary>
        /// <param name="e"></param>
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            base.OnAddValidators(e);
            // 是否已经存在相同辅助资料的验证器
            AbstractValidator ev = new IsExistNameSaveValidator();
            ev.EntityKey = "FBillHead";
            e.Validators.Add(ev);
            AbstractValidator cv = new IsExistCodeSaveValidator();
            cv.EntityKey = "FBillHead";
            e.Validators.Add(cv);
        }

        public static void ClearFlexCache(Context ctx)
        {
            // Both named caches are cleared under the database-level cache key, not the area key
            // that ClearFactorInfor uses.
            CacheUtil.ClearCache(ctx.GetDBCacheKey(), "T_BD_FLEXSITEMDETAILV");
            CacheUtil.ClearCache(ctx.GetDBCacheKey(), "T_BD_FLEXITEMDETAILV");
        }
    }
    /// <summary>
    /// 辅助资料已存在检查
    /// </summary>
    internal class IsExistNameSaveValidator : AbstractValidator
    {
        /// <summary>
        /// IsExistSameName returns 0 when there is no conflict. A return of 2 gives a warning
        /// saying a disabled record with the same name exists and asking whether to continue; any
        /// other non-zero value gives a blocking error.
        /// </summary>
        public override void Validate(Kingdee.BOS.Core.ExtendedDataEntity[] dataEntities, Kingdee.BOS.Core.Validation.ValidateContext validateContext, Kingdee.BOS.Context ctx)
        {
            int result;
            ValidationErrorInfo error;
            foreach (ExtendedDataEntity extendedDataEntity in dataEntities)
            {
                result = ServiceFactory.GetAssistantDataService(base.Context).IsExistSameName(base.Context, extendedDataEntity.DataEntity);
                if (result != 0)
                {
                    switch (result)
                    {
                        case 2:
                            {
                                // The bill number is the Number field, or an empty string when
                                // Number is null, empty or whitespace.
                                string billNo2 = ObjectUtils.IsNullOrEmptyOrWhiteSpace(extendedDataEntity.DataEntity["Number"]) ? "" : extendedDataEntity.DataEntity["Number"].ToString();
                                string pkValue2 = extendedDataEntity.DataEntity["Id"].ToString();
                                int dataEntityIndex2 = extendedDataEntity.DataEntityIndex;
                                int rowIndex2 = extendedDataEntity.RowIndex;
                                // Both the primary-key argument and the field-name argument take
                                // the entity's Id as a string.
                                string fieldName2 = extendedDataEntity.DataEntity["Id"].ToString();
                                string msg2 = ResManager.LoadKDString("辅助资料类别", "002006030013537", SubSystemType.BOS) + "\"{0}\"" + ResManager.LoadKDString("中已存在禁用状态的名称为", "002006030013540", SubSystemType.BOS) + "\"{1}\"" + ResManager.LoadKDString("的辅助资料，是否继续保存？", "002006030013543", SubSystemType.BOS);
                                // Placeholder {0} becomes the Name of the FID object, or the
                                // literal '0' when FID is null, and {1} becomes DataValue. The
                                // last argument repeats the Number-or-empty value.
                                error = new ValidationErrorInfo(billNo2, pkValue2, dataEntityIndex2, rowIndex2, fieldName2, String.Format(msg2, extendedDataEntity.DataEntity["FID"] == null ? "'0'" : (extendedDataEntity.DataEntity["FID"] as DynamicObject)["Name"].ToString(),
                                    extendedDataEntity.DataEntity["DataValue"].ToString()), ObjectUtils.IsNullOrEmptyOrWhiteSpace(extendedDataEntity.DataEntity["Number"]) ? "" : extendedDataEntity.DataEntity["Number"].ToString());
                                // Warning level lets the user choose to keep saving, unlike the
                                // Error level used for every other non-zero code.
                                error.ErrorLevel = ErrorLevel.Warning;
                                break;
                            }
                        // Every non-zero code other than 2 is treated as a plain duplicate name.
                        default:
                            {
                                string billNo1 = ObjectUtils.IsNullOrEmptyOrWhiteSpace(extendedDataEntity.DataEntity["Number"]) ? "" : extendedDataEntity.DataEntity["Number"].ToString();
                                string pkValue1 = extendedDataEntity.DataEntity["Id"].ToString();
                                int dataEntityIndex1 = extendedDataEntity.DataEntityIndex;
                                int rowIndex1 = extendedDataEntity.RowIndex;
                                string fieldName1 = extendedDataEntity.DataEntity["Id"].ToString();
                                string msg1 = ResManager.LoadKDString("辅助资料类别", "002006030013537", SubSystemType.BOS) + "\"{0}\"" + ResManager.LoadKDString("中已存在名称为", "002006030013546", SubSystemType.BOS) + "\"{1}\"" + ResManager.LoadKDString("的辅助资料!", "002006030013549", SubSystemType.BOS);
                                error = new ValidationErrorInfo(billNo1, pkValue1, dataEntityIndex1, rowIndex1, fieldName1, String.Format(msg1, extendedDataEntity.DataEntity["FID"] == null ? "'0'" : (extendedDataEntity.DataEntity["FID"] as DynamicObject)["Name"].ToString(),
                                    extendedDataEntity.DataEntity["DataValue"].ToString()), ObjectUtils.IsNullOrEmptyOrWhiteSpace(extendedDataEntity.DataEntity["Number"]) ? "" : extendedDataEntity.DataEntity["Number"].ToString());
                                error.ErrorLevel = ErrorLevel.Error;
                                break;
                            }
                    }
                    // An error is added only for a non-zero result, so each entity reports at most
                    // once.
                    validateContext.AddError(extendedDataEntity.DataEntity, error);
                }
            }
        }
    }
    /// <summary>
    /// Reports an error when the assistant data service finds another record in the same category
    /// with the same code.
    /// </summary>
    internal class IsExistCodeSaveValidator : AbstractValidator
    {
        public override void Validate(Kingdee.BOS.Core.ExtendedDataEntity[] dataEntities, Kingdee.BOS.Core.Validation.ValidateContext validateContext, Kingdee.BOS.Context ctx)
        {
            bool result;
            ValidationErrorInfo error;
            foreach (ExtendedDataEntity extendedDataEntity in dataEntities)
            {
                result = false;
                // The service is called only when Number is not null, so an entity without a code
                // is never reported as a duplicate.
                if (extendedDataEntity["Number"] != null)
                {
                    result = ServiceFactory.GetAssistantDataService(base.Context).IsExistSameCode(base.Context, extendedDataEntity.DataEntity);
                }
                if (result)
                {
                    string billNo1 = ObjectUtils.IsNullOrEmptyOrWhiteSpace(extendedDataEntity.DataEntity["Number"]) ? "" : extendedDataEntity.DataEntity["Number"].ToString();
                    string pkValue1 = extendedDataEntity.DataEntity["Id"].ToString();
                    int dataEntityIndex1 = extendedDataEntity.DataEntityIndex;
                    int rowIndex1 = extendedDataEntity.RowIndex;
                    string fieldName1 = extendedDataEntity.DataEntity["Id"].ToString();
                    string msg1 = ResManager.LoadKDString("辅助资料类别", "002006030013537", SubSystemType.BOS) + "\"{0}\"" + ResManager.LoadKDString("中已存在编码为", "002006030025355", SubSystemType.BOS) + "\"{1}\"" + ResManager.LoadKDString("的辅助资料!", "002006030013549", SubSystemType.BOS);
                    // Unlike the name check, {1} here is the Number value, with an empty string
                    // used when it is blank.
                    error = new ValidationErrorInfo(billNo1, pkValue1, dataEntityIndex1, rowIndex1, fieldName1, String.Format(msg1, extendedDataEntity.DataEntity["FID"] == null ? "'0'" : (extendedDataEntity.DataEntity["FID"] as DynamicObject)["Name"].ToString(),
                        ObjectUtils.IsNullOrEmptyOrWhiteSpace(extendedDataEntity.DataEntity["Number"]) ? "" : extendedDataEntity.DataEntity["Number"].ToString()),
                        ObjectUtils.IsNullOrEmptyOrWhiteSpace(extendedDataEntity.DataEntity["Number"]) ? "" : extendedDataEntity.DataEntity["Number"].ToString());
                    error.ErrorLevel = ErrorLevel.Error;
                    validateContext.AddError(extendedDataEntity.DataEntity, error);
                }
            }
        }
    }
}
