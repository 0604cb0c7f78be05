/*
 * Saves the row order of base-data control policies. It loads the creation organization and
 * base-data type fields, and sets the OrderbyRows option before the save runs. Afterwards it
 * clears each saved entity's policy cache and then the organization filter cache.
 */
using System;
using System.ComponentModel;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.ServicePlugIn.Organization
{
    /// <summary>
    /// 设置数据排序保存服务插件
    /// </summary>
    [Description("基础资料控制策略保存服务插件(设置数据排序)")]
    public class BaseDataControlPolicySaveSortDataServicePlugIn : AbstractOperationServicePlugIn
    {
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            // 目前提交的表单字段里面no获取创建组织（这里虽然静态数据包里面有该字段，但是没有这样提交）
            e.FieldKeys.Add("FCreateOrgId");
            e.FieldKeys.Add("FBaseDataTypeId");
            base.OnPreparePropertys(e);
        }

        public override void BeforeExecuteOperationTransaction(BeforeExecuteOperationTransaction e)
        {
            // Setting OrderbyRows to true on the operation option asks the save to keep the
            // submitted row order; it must be set before the transaction runs.
            base.Option.SetVariableValue("OrderbyRows", true);
           
        }

        public override void AfterExecuteOperationTransaction(AfterExecuteOperationTransaction e)
        {
            var orgService = new OrganizationService();
            foreach (DynamicObject item in e.DataEntitys)
            {
                // The cache key needs the creation organization and base-data type, which
                // OnPreparePropertys guarantees are loaded.
                orgService.ClearBDControlPolicyCache(base.Context, Convert.ToInt64(item["CreateOrg_Id"]), item["BaseDataType_Id"].ToString());
            }
            orgService.ClearOrgFilterCache(Context);
            base.AfterExecuteOperationTransaction(e);
        }
    }
}
