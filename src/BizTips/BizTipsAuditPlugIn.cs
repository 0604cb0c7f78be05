/*
 * Both classes share one internal helper. It stamps FMODIFYDATE in T_BOS_BIZTIPS with the current
 * time for every entity Id in the batch. BizTipsAuditPlugIn calls it after Audit or UnAudit, and
 * BizTipsForbidPlugIn after Enable, Disable or Forbid, all matched case-insensitively. Neither
 * calls the base hook.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.SqlBuilder;
using System;
using System.Collections.Generic;
using System.Text;

namespace Kingdee.BOS.App.ServicePlugIn.BizTips
{
    public class BizTipsAuditPlugIn : AbstractOperationServicePlugIn
    {
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            if (base.FormOperation.Operation.Equals("Audit", StringComparison.OrdinalIgnoreCase) || base.FormOperation.Operation.Equals("UnAudit", StringComparison.OrdinalIgnoreCase))
            {
                BizTipsAuditPlugIn.UpdateModifyDate(base.Context, e);
            }
        }

        /// <summary>
        /// Static and internal so the forbid plug-in can reuse it with its own context.
        /// </summary>
        internal static void UpdateModifyDate(Context ctx, EndOperationTransactionArgs e)
        {
            StringBuilder sql = new StringBuilder();
            StringBuilder sb = new StringBuilder();
            object[] array = new object[e.DataEntitys.Length];
            for (int i = 0; i < e.DataEntitys.Length; i++)
            {
                array[i] = e.DataEntitys[i]["Id"];
            }
            foreach (object obj in array)
            {
                // Ids go into the text as quoted literals with single quotes doubled, and
                // Substring(1) drops the leading comma. For example, Ids 7 and 8 give FID IN
                // ('7','8').
                sb.AppendFormat(",'{0}'", obj.ToString().Replace("'", "''"));
            }
            sql.AppendFormat("Update T_BOS_BIZTIPS SET FMODIFYDATE=@MODIFYDATE WHERE FID IN ({0})", sb.ToString().Substring(1));
            DBService dbService = new DBService();
            List<SqlParam> paras = new List<SqlParam>();
            // DateTime.Now is read once, so every row in the batch gets the same timestamp, and it
            // is the only bound parameter.
            SqlParam item = new SqlParam("@MODIFYDATE", KDDbType.DateTime, DateTime.Now);
            paras.Add(item);
            dbService.Execute(ctx, sql.ToString(), paras);
        }
    }

    public class BizTipsForbidPlugIn : AbstractOperationServicePlugIn
    {
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            if (base.FormOperation.Operation.Equals("Enable", StringComparison.OrdinalIgnoreCase) || FormOperation.Operation.Equals("Disable", StringComparison.OrdinalIgnoreCase) || FormOperation.Operation.Equals("Forbid", StringComparison.OrdinalIgnoreCase))
            {
                BizTipsAuditPlugIn.UpdateModifyDate(base.Context, e);
            }
        }
    }
}
