/*
 * After a successful save of attachment details, this rewrites the message of each successful
 * result. The new message holds the localized form name of the bill type, the bill number and the
 * attachment name. The bill type is taken from the first entity only and is used for every result.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.App.Core.Validation;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using System.Linq.Expressions;

namespace Kingdee.BOS.App.ServicePlugIn.Attachment
{
    /// <summary>
    /// 附件明细的保存操作插件
    /// </summary>
    [Description("附件明细的保存操作插件")]
    public class AttachmentSavePlugIn : Kingdee.BOS.Core.DynamicForm.PlugIn.AbstractOperationServicePlugIn
    {
        /// <summary>
        /// 预置字段操作字段集合
        /// </summary>
        /// <param name="e"></param>
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            // These field keys load the bill type and bill number that the success message needs.
            e.FieldKeys.Add("FBillType");
            e.FieldKeys.Add("FBILLNO");
        }

        /// <summary>
        /// 操作完成后，返回结果之前触发
        /// </summary>
        /// <param name="e"></param>
        public override void AfterExecuteOperationTransaction(AfterExecuteOperationTransaction e)
        {

            // A missing or failed operation result leaves all messages unchanged.
            if (this.OperationResult == null || !this.OperationResult.IsSuccess)
            {
                return;
            }
            var first = e.DataEntitys.FirstOrDefault();
            if (first == null)
            {
                return;
            }

            // Only the first entity's bill type is read, so every message uses the same form name.
            var billType = ObjectUtils.GetString(first["BillType"]);
            var iMetaDataService = ServiceHelper.GetService<IMetaDataService>();
            // When the metadata cannot be loaded as FormMetadata, the method returns and the
            // messages stay as they were.
            var metadata = iMetaDataService.Load(this.Context, billType, true) as FormMetadata;
            if (metadata == null) return;
            var name = metadata.BusinessInfo.GetForm().Name;
            // The name is taken in the user's LCID. If that entry is blank, the code falls back to
            // LCID 2052 (Simplified Chinese). A null name gives an empty string.
            var nameValue = (name != null ? name[this.Context.UserLocale.LCID] : string.Empty);
            if (name != null && ObjectUtils.IsNullOrEmptyOrWhiteSpace(name[this.Context.UserLocale.LCID]))
            {
                nameValue = name[2052];
            }
            foreach (var operateResult in this.OperationResult.OperateResult)
            {
                if (operateResult.SuccessStatus)
                {
                    // Results are matched to entities by comparing Id with PKValue; a result with
                    // no matching entity keeps its original message.
                    var firstMatch = e.DataEntitys.FirstOrDefault(a => a["Id"].Equals(operateResult.PKValue));
                    if (firstMatch != null)
                        operateResult.Message = string.Format(ResManager.LoadKDString("{0}{1}，{2} 保存成功！", "002014000004838", SubSystemType.BOS),
                            nameValue, ObjectUtils.GetString(firstMatch["BillNo"]), ObjectUtils.GetString(firstMatch["AttachmentName"]));
                }
            }
        }
    }
}
