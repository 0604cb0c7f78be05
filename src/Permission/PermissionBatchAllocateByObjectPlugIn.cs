/*
 * Narrows the subsystem-based batch allocation down to individual business objects. The two filter
 * overrides build "WHERE FOBJECTTYPEID in (...)" from the checked group and item rows instead of
 * subsystem ids. The "all" mode returns just the single object named in AllObjectID rather than
 * querying every controlled object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Kingdee.BOS;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Permission;

namespace Kingdee.BOS.App.ServicePlugIn.Permission
{
	[Description("批量业务对象权限分配服务插件")]
	public class PermissionBatchAllocateByObjectPlugIn : PermissionBatchAllocateBySubSysPlugIn
	{
		protected override string GetGroupObjectFilterString(DynamicObject data)
		{
			// Ids are quoted with embedded quotes doubled, so checked ids BD_A and B'X give "
			// WHERE FOBJECTTYPEID in ('BD_A','B''X')".
			string[] ids = this.GetObjectTypeIds(data).Select(o => "'" + o.Replace("'", "''") + "'").ToArray<string>();
			return string.Format(" WHERE FOBJECTTYPEID in ({0})", string.Join(",", ids));
		}

		private IEnumerable<string> GetObjectTypeIds(DynamicObject data)
		{
			DynamicObjectCollection source = data[this.GroupMainEntityKey] as DynamicObjectCollection;
			// Only group rows whose GroupMainCheck is true contribute their GroupMainObjectID.
			return from o in source.Where(o => (bool)o["GroupMainCheck"])
			select o["GroupMainObjectID"].ToString();
		}

		protected override string GetItemObjectFilterString(DynamicObject data)
		{
			string[] ids = (from o in (data[this.ItemMainEntryKey] as DynamicObjectCollection).Where(o => (bool)o["ItemMainCheck"])
			select "'" + o["ItemMainObjectID"].ToString().Replace("'", "''") + "'").ToArray<string>();
			return string.Format(" WHERE FOBJECTTYPEID in({0})", string.Join(",", ids));
		}

		/// <summary>
		/// Returns a one-item list whose BusinessObject has only Id set.
		/// </summary>
		protected override List<BusinessObject> GetSelectedObjects(DynamicObject obj)
		{
			List<BusinessObject> result = new List<BusinessObject>
			{
				new BusinessObject
				{
					Id = obj["AllObjectID"].ToString()
				}
			};
			return result;
		}
	}
}
