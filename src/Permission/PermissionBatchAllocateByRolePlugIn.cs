/*
 * Role-based batch permission allocation. The constructor maps the base class's group and item
 * detail entry keys and column names to this form's fields. Each save override first runs the base
 * save. It then calls AllocatePermissionByRole with the selected role ids plus one of three
 * inputs: an allocate status, the permission group ids or the permission item ids.
 */
using System.ComponentModel;
using Kingdee.BOS;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.ServicePlugIn.Permission
{
	[Description("批量角色权限分配服务插件")]
	public class PermissionBatchAllocateByRolePlugIn : PermissionBatchAllocateBasePlugIn
	{
		/// <summary>
		/// These keys and column names tell the base class which entries and fields of the role
		/// form hold the group and item yes/no/forbid choices.
		/// </summary>
		public PermissionBatchAllocateByRolePlugIn()
		{
			base.GroupDetailEntryKey = "GroupEntity";
			base.ItemDetailEntityKey = "ItemEntry";
			this.GroupCols = new GroupDetailEntryCol
			{
				GroupId = "GroupID",
				GroupYes = "GroupYes",
				GroupNo = "GroupNo",
				GroupForbid = "GroupForbid"
			};
			this.ItemCols = new ItemDetailEntryCol
			{
				ItemId = "ItemID",
				ItemYes = "ItemYes",
				ItemNo = "ItemNo",
				ItemForbid = "ItemForbid"
			};
		}

		protected override void SavePermissionDataByAll(DynamicObject data)
		{
			base.SavePermissionDataByAll(data);
			PermissionInnerService.AllocatePermissionByRole(base.Context, this.GetRolesIds(data), this.GetAllocateStatus(data));
		}

		protected override void SavePermissionDataByGroup(DynamicObject data)
		{
			base.SavePermissionDataByGroup(data);
			// Passing null for items limits the allocation to the selected groups; the items
			// override does the reverse.
			PermissionInnerService.AllocatePermissionByRole(base.Context, this.GetRolesIds(data), this.GetPermissionGroupIds(data), null);
		}

		protected override void SavePermissionDataByItems(DynamicObject data)
		{
			base.SavePermissionDataByItems(data);
			PermissionInnerService.AllocatePermissionByRole(base.Context, this.GetRolesIds(data), null, this.GetPermissionItemsIds(data));
		}

		private PermissionActionType GetAllocateStatus(DynamicObject data)
		{
			// AllocateStatus is read as an integer and cast to PermissionActionType; non-numeric
			// text makes int.Parse throw.
			return (PermissionActionType)int.Parse(data["AllocateStatus"].ToString());
		}
	}
}
