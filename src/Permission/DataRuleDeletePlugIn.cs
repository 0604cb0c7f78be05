/*
 * Delete-operation plug-in that blocks removal of data rules still referenced by role permissions.
 * OnAddValidators attaches DataRuleDeleteValidator to FBillHead. Validate keys the selected rules
 * by Id and runs one query over function-permission entries and base-data rule entries. It then
 * adds a validation error for each selected rule whose Id the query returns.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.BusinessRule;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn.MobileModel;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.Report.PlugIn;
using Kingdee.BOS.Core.Report.PlugIn.Args;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.ServicePlugIn.Permission
{
	[Description("数据规则删除服务插件")]
	public class DataRuleDeletePlugIn : AbstractOperationServicePlugIn
	{
		/// <summary>
		/// The validator is registered before the base call, so it runs whenever this delete
		/// operation is validated.
		/// </summary>
		public override void OnAddValidators(AddValidatorsEventArgs e)
		{
			e.Validators.Add(new DataRuleDeleteValidator
			{
				EntityKey = "FBillHead"
			});
			base.OnAddValidators(e);
		}
	}

	internal class DataRuleDeleteValidator : AbstractValidator
	{
		public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
		{
			Dictionary<string, ExtendedDataEntity> dicRuleDy = new Dictionary<string, ExtendedDataEntity>();

			// With nothing selected, no query is built or run.
			if (ObjectUtils.IsNullOrEmpty(dataEntities))
			{
				return;
			}
			foreach (var item in dataEntities)
			{
				// The Id's string form is the key that is later matched against query results; two
				// entities with the same Id would make Add throw.
				dicRuleDy.Add(item["Id"].ToString(), item);
			}
			
			//已分配权限的数据规则
			List<string> allRuleIdQuoted = dicRuleDy.Keys.Select(x => string.Format("'{0}'", x.Replace("'", "''"))).ToList();
			// Each Id is wrapped in single quotes with embedded quotes doubled, so Ids 5 and 6
			// give '5','6' for both IN lists.
			string ruleIdStr = string.Join(",", allRuleIdQuoted);
			// Both halves inner-join to T_SEC_FUNCPERMISSION and T_SEC_ROLE, so only references
			// that belong to an existing role count. UNION merges the two rule columns into one
			// distinct list.
			string checkFuncPermissionEntrySql = string.Format(@"
SELECT T_SEC_FUNCPERMISSIONENTRY.FDATARULE 
FROM T_SEC_FUNCPERMISSIONENTRY
INNER JOIN T_SEC_FUNCPERMISSION ON T_SEC_FUNCPERMISSION.FITEMID = T_SEC_FUNCPERMISSIONENTRY.FITEMID
INNER JOIN T_SEC_ROLE ON T_SEC_ROLE.FROLEID = T_SEC_FUNCPERMISSION.FROLEID
WHERE T_SEC_FUNCPERMISSIONENTRY.FDATARULE IN ({0})
UNION 
SELECT T_SEC_FUNCPERBASEDATARULEENTRY.FDATARULEID
FROM T_SEC_FUNCPERBASEDATARULEENTRY
INNER JOIN T_SEC_FUNCPERMISSION ON T_SEC_FUNCPERMISSION.FITEMID = T_SEC_FUNCPERBASEDATARULEENTRY.FITEMID
INNER JOIN T_SEC_ROLE ON T_SEC_ROLE.FROLEID = T_SEC_FUNCPERMISSION.FROLEID
WHERE T_SEC_FUNCPERBASEDATARULEENTRY.FDATARULEID IN ({0})", ruleIdStr);

			List<string> hasUsedRules = GetHasUsedRules(dataEntities, checkFuncPermissionEntrySql);
			foreach (var ruleDy in dicRuleDy)
			{
				// The comparison is by string, so the returned rule ids must match the Id text
				// exactly.
				if (hasUsedRules.Contains(ruleDy.Key))
				{
					var num = ruleDy.Value["Number"].ToString();
					var msg = string.Format(ResManager.LoadKDString("检测到系统中编码为“{0}”的数据规则已被引用，不能删除！可以点“查看角色”查看引用情况","002006000008955",SubSystemType.SEC,new object[0]),num);
					// The error cites the rule's Number in the message and the rule's Id, entity
					// index and row index, so the failure is tied to that rule's row.
					validateContext.AddError(dataEntities, new ValidationErrorInfo(
						num,
						ruleDy.Key,
						ruleDy.Value.DataEntityIndex,
						ruleDy.Value.RowIndex,
						ruleDy.Key,
						msg,
						num));
				}
			}
		}

		/// <summary>
		/// Runs the query on the plug-in's context and collects the first column of every row as a
		/// string.
		/// </summary>
		private List<string> GetHasUsedRules(ExtendedDataEntity[] dataEntities, string checkFuncPermissionEntrySql)
		{
			List<string> usedRules = new List<string>();
			using (IDataReader reader = DBUtils.ExecuteReader(base.Context, checkFuncPermissionEntrySql))
			{
				while (reader.Read())
				{
					usedRules.Add(DBReaderUtils.GetValue<string>(reader, 0));
				}
			}
			return usedRules;
		}
	}
}
