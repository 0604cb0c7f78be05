/*
 * After a report disable operation's transaction, runs one UPDATE per affected report. The UPDATE
 * sets FForbidStatus to 'B' on that report's rows in T_KDS_RptItemData.
 */
using System;
using System.ComponentModel;
using System.Text;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.ServicePlugIn.KDS
{
    /// <summary>
    /// 报表-禁用
    /// </summary>
    [Description("报表-禁用")]
    public class KDSRptForbidPlugIn : AbstractOperationServicePlugIn
    {
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            foreach (var item in e.DataEntitys)
            {
                // The report Id is passed as a string and bound with DbType.String.
                string rpid = Convert.ToString(item["Id"]);

                this.ForbidRptItemDatas(rpid);//报表被禁用后同时把之前取数（range表）过来的数据禁用

            }
        }

        private void ForbidRptItemDatas(string rptId)
        {
            StringBuilder strBld = new StringBuilder();
            // Only rows with FShared = '0' are changed; shared rows keep their status.
            strBld.AppendLine("update T_KDS_RptItemData set FForbidStatus='B' Where FRptId = @frptid1 AND FShared = '0'");
            SqlParam[] parIn = new SqlParam[] { new SqlParam("@frptid1", System.Data.DbType.String, rptId) };
            DBUtils.Execute(this.Context, strBld.ToString(), parIn);

        }
    }
}
