/*
 * Rejects saving a publish record whose entry form is already used by another publish record. The
 * validator receives the business info of the publish form. For each record, IsExistEntryForm
 * loads the Ids of all records with the same FEntryFormId. Any Id other than the record's own
 * counts as a conflict and adds one error naming the entry form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.ServicePlugIn.BusinessFlow
{
    /// <summary>
    /// 入口单据是否存在已发布的校验器
    /// </summary>
    internal class IsExistEntryFormValidator : AbstractValidator
    {
        /// <summary>
        /// 业务信息
        /// </summary>
        private BusinessInfo _businessInfo;

        /// <summary>
        /// 初始化校验器
        /// </summary>
        /// <param name="businessInfo"></param>
        public IsExistEntryFormValidator(BusinessInfo businessInfo)
        {
            // Kept to query other records of the same form in IsExistEntryForm.
            _businessInfo = businessInfo;
        }

        /// <summary>
        /// 校验方法
        /// </summary>
        /// <param name="dataEntities"></param>
        /// <param name="validateContext"></param>
        /// <param name="ctx"></param>
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            //1、遍历
            foreach (var dynamicObjectExtend in dataEntities)
            {
                //依次判断每一个表单ID是否有重置问题
                bool isExistEntityForm = IsExistEntryForm(dynamicObjectExtend);
                // The error is bound to FEntryFormId, shows the entry form's Name in its text and
                // the record Number as title.
                if (isExistEntityForm)
                {
                    ValidationErrorInfo errorMessage = new ValidationErrorInfo("FEntryFormId",
                      dynamicObjectExtend.DataEntity["Id"].ToString(), dynamicObjectExtend.DataEntityIndex,
                      dynamicObjectExtend.RowIndex, dynamicObjectExtend.DataEntity["Id"].ToString(),
                      string.Format(ResManager.LoadKDString("入口单据“{0}”已经在别处做配置，相同的入口单据不能重复配置。", "002006030013552", SubSystemType.BOS),
                      (dynamicObjectExtend["EntryFormId"] as DynamicObject)["Name"].ToString()), dynamicObjectExtend["Number"].ToString(), ErrorLevel.Error);
                    validateContext.AddError(dynamicObjectExtend.DataEntity, errorMessage);
                }
            }
        }

        /// <summary>
        /// 是否存在已配置的相同的入口单据
        /// </summary>
        /// <param name="dynObj"></param>
        /// <returns></returns>
        private bool IsExistEntryForm(ExtendedDataEntity dynObj)
        {
            var entryForm = dynObj.DataEntity["EntryFormId"] as DynamicObject;
            var formId = entryForm["Id"].ToString();//入口单据Id
            var currentPID = Convert.ToInt64(dynObj.DataEntity["Id"]);//当前行
            List<SelectorItemInfo> selectors = new List<SelectorItemInfo>();
            // Only FId is loaded, since only record Ids are compared.
            selectors.Add(new SelectorItemInfo("FId"));
            OQLFilter fis = new OQLFilter
            {
                new OQLFilterHeadEntityItem()
                {
                    // Filters on the header entity by entry form Id; single quotes in the Id are
                    // doubled for the string literal.
                    EntityKey = "FBillHead",
                    FilterString = string.Format("FEntryFormId='{0}'", formId.Replace("'", "''"))
                },
            };
            var viewService = ServiceFactory.GetViewService(this.Context);
            var objs = viewService.Load(this.Context, _businessInfo, selectors, fis);
            // The record's own Id is excluded, so saving an existing record again does not clash
            // with itself; e.g. found Ids {100} with current 100 give false, {100, 205} give true.
            if (objs.Length > 0 && objs.Any(t => Convert.ToInt64(t["Id"]) != currentPID))
            {
                return true;
            }
            return false;
        }
    }
}
