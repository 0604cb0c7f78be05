/*
 * Before the transaction opens, removes the T_SEC_ROLEUSER rows of each user entity in the
 * operation, building one parameterized DELETE per entity and running them together in a single
 * batch.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using System.Collections.Generic;
using System.Data;

namespace Kingdee.BOS.App.ServicePlugIn.UserManage
{
    /// <summary>
    /// 用户管理_删除插件
    /// </summary>
    public class Delete : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// 事物开启前
        /// </summary>
        /// <param name="e"></param>
        public override void BeginOperationTransaction(BeginOperationTransactionArgs e)
        {
            List<SqlObject> sqlList = new List<SqlObject>();
            // A null DataEntitys throws here; an empty array sends an empty batch.
            foreach (var entity in e.DataEntitys)
            {
                // The Id is bound as an Int64 parameter rather than written into the SQL text.
                SqlParam param = new SqlParam("@FUserId", DbType.Int64, entity["Id"]);
                sqlList.Add(new SqlObject(" DELETE FROM  T_SEC_ROLEUSER WHERE FUserId=@FUserId", param));
            }
            DBUtils.ExecuteBatch(this.Context, sqlList);
            base.BeginOperationTransaction(e);
        }
    }
}
