/*
 * Checks, when a write-back rule is re-enabled, that its target (downstream) form supports linking
 * and write-back. For each record, CheckLinkSet requires a target form Id, loads that form's
 * metadata, and requires a link set whose first link entity has a parent entity key and a table
 * name. It then loads the rule's own metadata. Every formula variable that resolves to a target
 * field must lie in the header, a sub-header or the first link's parent entity. Each failure adds
 * one error and ends checking of that record.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Data;

namespace Kingdee.BOS.App.ServicePlugIn.BusinessFlow
{
    /// <summary>
    /// 保存反写规则，校验器
    /// </summary>
    class WriteBackRuleValidator : AbstractValidator
    {
        /// <summary>
        /// 校验标识，为单据头校验包含行校验
        /// </summary>
        public override string EntityKey
        {
            get
            {
                return "FBillHead";
            }
        }

        /// <summary>
        /// 校验事件
        /// </summary>
        /// <param name="dataEntities"></param>
        /// <param name="validateContext"></param>
        /// <param name="ctx"></param>
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            foreach (ExtendedDataEntity dataEntity in dataEntities)
            {
                this.StartCheck(dataEntity, validateContext, ctx);
            }
        }

        /// <summary>
        /// 执行检查
        /// </summary>
        private bool StartCheck(ExtendedDataEntity dataEntity, ValidateContext validateContext, Context ctx)
        {
            // The result only allows chaining further checks; Validate ignores it.
            var result = true;
            result = result && this.CheckLinkSet(dataEntity, validateContext, ctx);//写回单据可以支持联查、反写
            return result;
        }

        /// <summary>
        /// 写回单据可以支持联查、反写
        /// </summary>
        /// <param name="dataEntity"></param>
        /// <param name="validateContext"></param>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private bool CheckLinkSet(ExtendedDataEntity dataEntity, ValidateContext validateContext, Context ctx)
        {
            var billNo = dataEntity.BillNo;
            // Read from FTargetFormId_Id; a blank value means no target form is set and gives
            // error E1.
            var targetFormId = Convert.ToString(dataEntity["FTargetFormId_Id"]);
            if (string.IsNullOrWhiteSpace(targetFormId))
            {
                var errorInfo = new ValidationErrorInfo(
                        "FTargetFormId",
                        Convert.ToString(dataEntity.DataEntity[0]),
                        dataEntity.DataEntityIndex,
                        dataEntity.RowIndex,
                        "E1",
                        ResManager.LoadKDString("下游单据必须设定", "002006030026780", SubSystemType.BOS),
                        billNo,
                        ErrorLevel.Error);
                validateContext.AddError(dataEntity.DataEntity, errorInfo);
                return false;
            }
            var businessInfo = this.LoadBusinessInfo(ctx, targetFormId);
            LinkTableSet linkTableSet = businessInfo.GetForm().LinkSet;
            // Default message for every link set failure; the formula check below replaces it with
            // its own text.
            var errorMsg = string.Format(ResManager.LoadKDString("下游单据{0}的单据关联配置未设定，无法支持联查、反写", "002006030026781", SubSystemType.BOS), businessInfo.GetForm().Name.ToString());
            var isFail = false;
            if (linkTableSet == null)
            {
                isFail = true;
            }
            else if (linkTableSet.LinkEntitys == null || linkTableSet.LinkEntitys.Count == 0)
            {
                isFail = true;
            }
            else
            {
                // Only the first link entity is checked; its ParentEntityKey is also the one body
                // entity allowed for formula fields.
                var firstLink = linkTableSet.LinkEntitys[0];
                if (string.IsNullOrWhiteSpace(firstLink.ParentEntityKey) || string.IsNullOrWhiteSpace(firstLink.TableName))
                {
                    isFail = true;
                }
                else
                {
                    //尽管这里可能不是关联表到对应表的第一行映射，但这里也是表达必填项已构建
                    var writeRule = this.LoadWriteBackRule(ctx, Convert.ToString(dataEntity.DataEntity[0]));
                    //检查计算公式
                    var exprs = CalcExprParser.GetExprVariables(writeRule.Formula);
                    foreach (var expr in exprs)
                    {
                        var field = businessInfo.GetField(expr);
                        // Variables that are not fields of the target form (field null) are
                        // skipped; e.g. a field in a second body entity that is not the first
                        // link's parent fails here.
                        if (field != null && !(field.Entity is HeadEntity)
                            && !(field.Entity is SubHeadEntity)
                            && !StringUtils.EqualsIgnoreCase(field.EntityKey, firstLink.ParentEntityKey))
                        {
                            errorMsg = ResManager.LoadKDString("反写值计算公式所用的字段，必须是单据头及关联主单据体中的字段。", "002546030026779", SubSystemType.BOS);
                            isFail = true;
                            break;
                        }
                    }
                }
            }
            if (isFail)
            {
                // All link set and formula failures share code E2 on FTargetFormId.
                var errorInfo = new ValidationErrorInfo(
                        "FTargetFormId",
                        Convert.ToString(dataEntity.DataEntity[0]),
                        dataEntity.DataEntityIndex,
                        dataEntity.RowIndex,
                        "E2",
                        errorMsg,
                        billNo,
                        ErrorLevel.Error);
                validateContext.AddError(dataEntity.DataEntity, errorInfo);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 加载单据配置信息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formId"></param>
        /// <returns></returns>
        private BusinessInfo LoadBusinessInfo(Context ctx, string formId)
        {
            var metaDataService = ServiceHelper.GetService<IMetaDataService>();
            FormMetadata formMetadata = metaDataService.Load(ctx, formId, true) as FormMetadata;
            return formMetadata.BusinessInfo;
        }

        /// <summary>
        /// 加载反写规则配置信息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="ruleId"></param>
        /// <returns></returns>
        private WriteBackRuleElement LoadWriteBackRule(Context ctx, string ruleId)
        {
            var metaDataService = ServiceHelper.GetService<IMetaDataService>();
            WriteBackRuleMetadata metaData = metaDataService.LoadByModelTypeId(this.Context, ruleId, 780, true) as WriteBackRuleMetadata;
            // Only the Rule element is needed, for its Formula.
            return metaData.Rule;
        }
    }
}
