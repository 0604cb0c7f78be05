/*
 * Handles an operation on records that each reference a bill form through BillFormID. Before the
 * transaction's own work, it bumps the metadata type version of every referenced form. After the
 * work, it clears the auto-repair cache of each distinct form. Both hooks read BillFormID, which
 * OnPreparePropertys has the platform load. That value can arrive as a referenced DynamicObject
 * holding an Id, or as a plain string, so each hook accepts both shapes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.BillCodeRule;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.ServicePlugIn
{
    public class BillCodeRuleDeletePlugIn : AbstractOperationServicePlugIn
    {
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            // Without this key the BillFormID property read by both transaction hooks would not be
            // loaded on the entities.
            e.FieldKeys.Add("FBillFormID");//单据ID字段
        }

        public override void BeginOperationTransaction(BeginOperationTransactionArgs e)
        {
            // 1、自动修复Cache 标记刷新
            string billFormID = "";
            List<string> billFormIDs = new List<string>();
            // With no entities there is nothing to refresh, and this early return also skips the
            // base call.
            if (e.DataEntitys == null)
            {
                return;
            }
            foreach (DynamicObject dynamicObject in e.DataEntitys)
            {
                if (dynamicObject["BillFormID"] == null)
                {
                    continue;
                }
                // 兼容服务中心，服务端反序列化后FormID已经从DynamicObject变为String
                if (dynamicObject["BillFormID"] is DynamicObject)
                {
                    var objBillFormID = dynamicObject["BillFormID"];
                    // A referenced form object whose Id is null contributes nothing.
                    if (objBillFormID as DynamicObject != null && (dynamicObject["BillFormID"] as DynamicObject)["Id"] == null)
                    {
                        continue;
                    }
                    billFormID = (dynamicObject["BillFormID"] as DynamicObject)["Id"].ToString();
                }
                else
                {
                    billFormID = dynamicObject["BillFormID"].ToString();
                }

                // Blank IDs are dropped, but duplicates are kept here; the end hook removes them
                // with a case-insensitive set.
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(billFormID))
                {
                    billFormIDs.Add(billFormID);
                }
            }
            if (billFormIDs.Count > 0)
            {
                // One batched version bump covers every collected form; an empty list skips the
                // call.
                FormDBUtils.UpdateFormTypeVersion(billFormIDs.ToArray(), Context);
            }
            base.BeginOperationTransaction(e);
        }

        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            // 2、更新自动修单Cache标记
            HashSet<string> formIdSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // The same two-shape read as the begin hook, through ObjectUtils.GetString. The set
            // ignores case, so "Form_A" and "form_a" cause a single cache removal.
            foreach (DynamicObject dynamicObject in e.DataEntitys)
            {
                var formId = dynamicObject["BillFormID"] as DynamicObject;
                var formIdStr = formId != null ? ObjectUtils.GetString(formId["Id"])
                    : ObjectUtils.GetString(dynamicObject["BillFormID"]);
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(formIdStr))
                    formIdSet.Add(formIdStr);
            }
            // 清除修单Cache
            IBillNoRepairService repairService = ServiceHelper.GetService<IBillNoRepairService>();
            foreach (string item in formIdSet)
            {
                // One cache removal per distinct form ID.
                repairService.RemoveFormIsAutoRepairCache(this.Context, item);
            }
            base.EndOperationTransaction(e);
        }
    }
}
