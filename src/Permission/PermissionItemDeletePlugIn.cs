/*
 * After the delete transaction for permission items, it removes rows tied to each deleted item id
 * from T_SEC_PermissionItemEntry, t_sec_FuncPermissionEntry and T_SEC_PermissionObjectEntry. All
 * statements run as one batch.
 */
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Kingdee.BOS.Orm.DataEntity;
using System.Data;

namespace Kingdee.BOS.App.ServicePlugIn.Permission
{
	[Description("权限控制项删除服务插件")]
	public class PermissionItemDeletePlugIn : AbstractOperationServicePlugIn
	{
		public override void EndOperationTransaction(EndOperationTransactionArgs e)
		{
			List<SqlObject> list = new List<SqlObject>();
			SqlParam value;
			foreach (DynamicObject dynamicObject in e.DataEntitys)
			{
				// One parameter object holds the item id and is shared by that item's three DELETE
				// statements.
				value = new SqlParam("@FPERMISSIONITEMID", DbType.String, dynamicObject["Id"]);
				list.Add(new SqlObject(" DELETE FROM  T_SEC_PermissionItemEntry WHERE FPREPERITEMID=@FPERMISSIONITEMID", value));
				list.Add(new SqlObject(" DELETE FROM  t_sec_FuncPermissionEntry WHERE FPERMISSIONITEMID=@FPERMISSIONITEMID", value));
				list.Add(new SqlObject(" DELETE FROM  T_SEC_PermissionObjectEntry WHERE FPERMISSIONITEMID=@FPERMISSIONITEMID", value));
			}
			// The batch runs before the base handler; when no entities are passed, the list is
			// empty.
			DBUtils.ExecuteBatch(base.Context, list);
			base.EndOperationTransaction(e);
		}
	}
}
