/*
 * After Audit, UnAudit, Enable, Disable or Forbid (matched case-insensitively), it maps the
 * affected bill type Ids to their forms through T_BAS_BILLTYPE. For each type-form pair it clears
 * the parameter cache entry, then bumps the version of each distinct form. Any other operation
 * does nothing, and the base hook is not called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.ServicePlugIn
{
    public class BillTypeAuditPlugIn : AbstractOperationServicePlugIn
    {
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            if (FormOperation.Operation.Equals("Audit", StringComparison.OrdinalIgnoreCase) ||
                FormOperation.Operation.Equals("UnAudit", StringComparison.OrdinalIgnoreCase) ||
                this.FormOperation.Operation.Equals("Enable", StringComparison.OrdinalIgnoreCase) ||
                this.FormOperation.Operation.Equals("Disable", StringComparison.OrdinalIgnoreCase) ||
                this.FormOperation.Operation.Equals("Forbid", StringComparison.OrdinalIgnoreCase))
            {
                // Entity Ids are copied in order; each Id is assumed to be the FBILLTYPEID key
                // looked up below.
                object[] ids = new object[e.DataEntitys.Length];
                for (int i = 0; i < e.DataEntitys.Length; i++)
                {
                    ids[i] = e.DataEntitys[i]["Id"];
                }
                this.UpdateBillCache(ids);
            }
        }

        private void UpdateBillCache(object[] ids)
        {
            // An empty batch returns before any SQL is built.
            if (ids.Length < 1)
            {
                return;
            }
            StringBuilder sql = new StringBuilder();
            StringBuilder sb = new StringBuilder();
            foreach (object obj in ids)
            {
                // Each Id gets a leading comma and doubled single quotes, and Substring(1) then
                // drops the first comma. For example, Ids 1001 and 1002 give '1001','1002'.
                sb.AppendFormat(",'{0}'", obj.ToString().Replace("'", "''"));
            }
            sql.AppendFormat("SELECT DISTINCT FBILLFORMID,FBILLTYPEID FROM T_BAS_BILLTYPE WHERE FBILLTYPEID IN ({0})", sb.ToString().Substring(1));
            DBService dbService = new DBService();
            DataTable dt = dbService.ExecuteDataSet(this.Context, sql.ToString()).Tables[0];
            // 更新对应主体缓存
            // 1、收集主体
            List<string> formIds = new List<string>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    formIds.Add(dr["FBILLFORMID"].ToString());
                    // 2、清除单据类型参数缓存
                    string tableName = string.Format("{0}_{1}_BOS_BILLTYPEPARACache", dr["FBILLTYPEID"].ToString(), dr["FBILLFORMID"].ToString());
                    CacheUtil.ClearCache(Context.DBId, typeof(BusinessDataWriter).Namespace, tableName);
                }
                // Several bill types can share one form, so duplicates are removed before the
                // version bump.
                formIds = formIds.Distinct().ToList();
                if (formIds.Count > 0)
                {
                    FormDBUtils.UpdateFormTypeVersion(formIds.ToArray(), this.Context);  // 审核、反审核单据类型安全 专用
                }
            }
        }
    }
}
