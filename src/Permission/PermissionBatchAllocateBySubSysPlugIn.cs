/*
 * Batch permission allocation by subsystem. It sits between the top-class base plug-in and the
 * object-level subclass, which overrides all three methods again. The group and item filters
 * select business objects through "WHERE FSubsysId in(...)" built from the ticked rows. The "all"
 * mode asks the permission inner service for every permission-controlled business object in the
 * single subsystem given in AllSubSystemID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Kingdee.BOS;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.List.PlugIn;
using Kingdee.BOS.Core.List.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.MobileModel;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.KDThread;

namespace Kingdee.BOS.App.ServicePlugIn.Permission
{
	[Description("批量业务对象权限分配服务插件")]
	public class PermissionBatchAllocateBySubSysPlugIn : PermissionBatchAllocateByTopClsPlugIn
	{
		protected override string GetGroupObjectFilterString(DynamicObject data)
		{
			// Checked subsystem ids S1 and S2 give " WHERE FSubsysId in('S1','S2')", with any
			// embedded single quotes doubled.
			string[] ids = this.GetSubsystemIds(data).Select(o => "'" + o.Replace("'", "''") + "'").ToArray<string>();
			return string.Format(" WHERE FSubsysId in({0})", string.Join(",", ids));
		}

		private IEnumerable<string> GetSubsystemIds(DynamicObject data)
		{
			DynamicObjectCollection source = data[this.GroupMainEntityKey] as DynamicObjectCollection;
			// Only group rows whose GroupMainCheck is true contribute their GroupMainSubSystemID.
			return from o in source.Where(o => (bool)o["GroupMainCheck"])
			select o["GroupMainSubSystemID"].ToString();
		}

		protected override string GetItemObjectFilterString(DynamicObject data)
		{
			string[] ids = (from o in (data[this.ItemMainEntryKey] as DynamicObjectCollection).Where(o => (bool)o["ItemMainCheck"])
			select "'" + o["ItemMainSubSystemID"].ToString().Replace("'", "''") + "'").ToArray<string>();
			return string.Format(" WHERE FSubsysId in({0})", string.Join(",", ids));
		}

		protected override List<BusinessObject> GetSelectedObjects(DynamicObject obj)
		{
			// Unlike the object subclass, this queries all controlled objects of one subsystem;
			// the id's single quotes are doubled before being placed in the clause.
			return PermissionInnerService.GetAllPermissionControledBizObjects(base.Context, string.Format(" WHERE FSubsysId in('{0}')", obj["AllSubSystemID"].ToString().Replace("'", "''")));
		}
	}
}
