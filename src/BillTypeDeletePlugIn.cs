/*
 * In the begin hook, it looks up the forms that own the bill type Ids in T_BAS_BILLTYPE. For each
 * form found, it writes the current tick count into FVERSION in T_META_OBJECTTYPE. The lookup runs
 * before the base hook, while the bill type rows read here are still as they stood when the
 * operation began.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.ServicePlugIn
{
    public class BillTypeDeletePlugIn : AbstractOperationServicePlugIn
    {
        public override void BeginOperationTransaction(BeginOperationTransactionArgs e)
        {
            // The query is lazy; ToList runs it once to build the list passed on.
            var ids = (from p in e.DataEntitys select p["Id"]);
            UpdateBillCache(ids.ToList());
            base.BeginOperationTransaction(e);
        }

        private void UpdateBillCache(List<object> ids)
        {
            if (ids == null || ids.Count < 1)
            {
                return;
            }
            StringBuilder sql = new StringBuilder();
            StringBuilder sb = new StringBuilder();
            foreach (object obj in ids)
            {
                sb.AppendFormat(",'{0}'", obj.ToString().Replace("'", "''"));
            }
            sql.AppendFormat("SELECT DISTINCT FBILLFORMID FROM T_BAS_BILLTYPE WHERE FBILLTYPEID IN ({0})", sb.ToString().Substring(1));
            DBService dbService = new DBService();
            DataTable dataTable = dbService.ExecuteDataSet(this.Context, sql.ToString()).Tables[0];
            // The builder is emptied and reused to hold the UPDATE batch.
            sql.Clear();
            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                foreach (DataRow dataRow in dataTable.Rows)
                {
                    // DateTime.Now.Ticks is read for each row, giving one statement per form
                    // separated by ";\n". For example, two forms produce two UPDATEs sent in a
                    // single Execute call.
                    sql.AppendFormat("UPDATE T_META_OBJECTTYPE SET FVERSION = '{0}' WHERE FID = '{1}';\n", DateTime.Now.Ticks, dataRow["FBILLFORMID"].ToString().Replace("'", "''"));
                }
                if (sql.Length > 0)
                {
                    dbService.Execute(this.Context, sql.ToString());
                }
            }
        }
    }
}
