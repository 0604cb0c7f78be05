/*
 * After the unforbid operation's transaction work, resets FForbidStatus to 'A' on every non-shared
 * item data row that belongs to the processed reports, all in one update.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Kingdee.BOS.App.ServicePlugIn.KDS
{
    /// <summary>
    /// 报表-反禁用
    /// </summary>
    [System.ComponentModel.Description("报表-反禁用")]
    public class KDSRptUnforbidPlugIn : AbstractOperationServicePlugIn
    {       
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            var allItems = e.DataEntitys.Select(p => { return Convert.ToString(p["Id"]); }).ToList();
            // No entities means no update.
            if (allItems.Count == 0)
                return;
            
            UnforbidRptItemDatas(allItems);            
        }

        /// <summary>
        /// 更新项目业务数据的禁用状态
        /// </summary>
        /// <param name="rptIds"></param>
        private void UnforbidRptItemDatas(List<string> rptIds)
        {
            // Single quotes are doubled so each id stays inside its literal, and nulls become
            // empty strings; ids 101 and 102 give in ('101','102').
            var safeIds = rptIds.Select(id => (id ?? string.Empty).Replace("'", "''"));
            var sql = string.Format("update t_Kds_RptItemData set FForbidStatus='A' Where FShared = '0' And FRPTID in ('{0}')", string.Join("','", safeIds));
            DBUtils.Execute(this.Context, sql);
        }
    }
}
