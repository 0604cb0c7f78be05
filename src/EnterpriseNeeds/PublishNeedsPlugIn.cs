/*
 * When an operation's transaction ends, marks the linked T_BAS_ENTERPRISENEEDS rows whose
 * FTREATMENT is '2' with FDEALSTATUS '1'. The ids come from each entity's Number_Id value and are
 * bound as named parameters.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.ServicePlugIn.EnterpriseNeeds
{
	public class PublishNeedsPlugIn : AbstractOperationServicePlugIn
	{
		#region 结束流程，更新关闭状态
		public override void EndOperationTransaction(EndOperationTransactionArgs e)
		{
			if (e.DataEntitys.Length == 0)
				return;

			List<string> ids = new List<string>();
			foreach(var dataEntity in e.DataEntitys)
			{
				// A non-string Number_Id becomes null here and is sent as an empty string below.
				ids.Add(dataEntity["Number_Id"] as string);
			}

			if(ids.Count > 0)
			{
				List<SqlParam> paramList = new List<SqlParam>();
				List<string> paramNames = new List<string>();
				for (int i = 0; i < ids.Count; i++)
				{
					string paramName = "@FID" + i;
					paramNames.Add(paramName);
					paramList.Add(new SqlParam(paramName, KDDbType.String, ids[i] ?? string.Empty));
				}
				//更新状态
				System.Text.StringBuilder strSql = new System.Text.StringBuilder();
				// The update does not depend on the operation id, so it runs for every operation
				// this plug-in handles.
				strSql.AppendLine("UPDATE T_BAS_ENTERPRISENEEDS SET FDEALSTATUS = '1' ");
				strSql.AppendLine(string.Format("WHERE FTREATMENT ='2' AND FID in ({0})", string.Join(",", paramNames)));
				DBUtils.Execute(this.Context,strSql.ToString(), paramList);
			}

			base.EndOperationTransaction(e);
		}
		#endregion


		#region 附加查询字段
		public override void OnPreparePropertys(PreparePropertysEventArgs e)
		{
			// Asks that FNEEDID be loaded with the entities for this operation.
			e.FieldKeys.Add("FNEEDID");
		}
		#endregion
	}
}
