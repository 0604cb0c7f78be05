// Stand-in for the Kingdee BOS platform: the inner permission service, writing a role's function permissions
// (T_SEC_FUNCPERMISSION, one row a role and object; T_SEC_FUNCPERMISSIONENTRY, one row a permission item).
using System;
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Permission;

namespace Kingdee.BOS.App.Core
{
    public class PermissionInnerService : IPermissionInnerService
    {
        /// <summary>the objects that have permission items (T_SEC_PERMISSIONOBJECTENTRY), filtered by a WHERE clause on
        /// FOBJECTTYPEID and FSUBSYSID</summary>
        public List<BusinessObject> GetAllPermissionControledBizObjects(Context ctx, string filter)
        {
            string sql = "SELECT FOBJECTTYPEID FROM (SELECT o.FID FOBJECTTYPEID, o.FSUBSYSID FSUBSYSID FROM T_META_OBJECTTYPE o"
                + " WHERE o.FID IN (SELECT FOBJECTTYPEID FROM T_SEC_PERMISSIONOBJECTENTRY)) T " + filter + " ORDER BY FOBJECTTYPEID";
            List<BusinessObject> objects = new List<BusinessObject>();
            foreach (DataRow row in DBUtils.ExecuteDataSet(ctx, sql).Tables[0].Rows)
            {
                objects.Add(new BusinessObject { Id = Convert.ToString(row[0]) });
            }
            return objects;
        }

        /// <summary>every permission item of each object gets the object's action</summary>
        public void AllocatePermissionByObject(Context ctx, long[] roleIds, Dictionary<string, PermissionActionType> objectActions)
        {
            foreach (KeyValuePair<string, PermissionActionType> objectAction in objectActions)
            {
                Allocate(ctx, roleIds, objectAction.Key, (item, group) => objectAction.Value);
            }
        }

        /// <summary>each object's permission items get the action of their group, or their own; the stand-in keeps to the
        /// items that each object has, whatever isBatch says</summary>
        public void AllocatePermissionByObject(Context ctx, long[] roleIds, List<BusinessObject> objects, Dictionary<string, PermissionActionType> groupActions, Dictionary<string, PermissionActionType> itemActions, bool isBatch)
        {
            foreach (BusinessObject obj in objects)
            {
                Allocate(ctx, roleIds, obj.Id, (item, group) => ActionOf(item, group, groupActions, itemActions));
            }
        }

        /// <summary>every permission item of every object under permission control gets the action</summary>
        public void AllocatePermissionByRole(Context ctx, long[] roleIds, PermissionActionType action)
        {
            foreach (BusinessObject obj in GetAllPermissionControledBizObjects(ctx, ""))
            {
                Allocate(ctx, roleIds, obj.Id, (item, group) => action);
            }
        }

        /// <summary>the permission items of every object under permission control get the action of their group, or their own</summary>
        public void AllocatePermissionByRole(Context ctx, long[] roleIds, Dictionary<string, PermissionActionType> groupActions, Dictionary<string, PermissionActionType> itemActions)
        {
            AllocatePermissionByObject(ctx, roleIds, GetAllPermissionControledBizObjects(ctx, ""), groupActions, itemActions, true);
        }

        private static PermissionActionType? ActionOf(string item, string group, Dictionary<string, PermissionActionType> groupActions, Dictionary<string, PermissionActionType> itemActions)
        {
            PermissionActionType action;
            if (groupActions != null && group != null && groupActions.TryGetValue(group, out action))
            {
                return action;
            }
            if (itemActions != null && itemActions.TryGetValue(item, out action))
            {
                return action;
            }
            return null;
        }

        /// <summary>for each role, stores the action that actionOf gives each permission item of the object (none: left as it is)</summary>
        private static void Allocate(Context ctx, long[] roleIds, string objectId, Func<string, string, PermissionActionType?> actionOf)
        {
            List<SqlParam> objectParam = new List<SqlParam> { new SqlParam("@object", DbType.String, objectId) };
            DataTable items = DBUtils.ExecuteDataSet(ctx, "SELECT e.FPERMISSIONITEMID, i.FGROUPID FROM T_SEC_PERMISSIONOBJECTENTRY e"
                + " LEFT JOIN T_SEC_PERMISSIONITEM i ON i.FITEMID = e.FPERMISSIONITEMID WHERE e.FOBJECTTYPEID = @object ORDER BY e.FPERMISSIONITEMID", objectParam).Tables[0];
            foreach (long roleId in roleIds)
            {
                object permissionId = null;
                foreach (DataRow item in items.Rows)
                {
                    PermissionActionType? action = actionOf(Convert.ToString(item[0]), item[1] == DBNull.Value ? null : Convert.ToString(item[1]));
                    if (action == null)
                    {
                        continue;
                    }
                    permissionId = permissionId ?? PermissionRow(ctx, roleId, objectId);
                    List<SqlParam> parameters = new List<SqlParam>
                    {
                        new SqlParam("@permission", DbType.Int64, permissionId),
                        new SqlParam("@item", DbType.String, item[0]),
                        new SqlParam("@status", DbType.String, ((int)action.Value).ToString())
                    };
                    if (DBUtils.Execute(ctx, "UPDATE T_SEC_FUNCPERMISSIONENTRY SET FPERMISSIONSTATUS = @status WHERE FITEMID = @permission AND FPERMISSIONITEMID = @item", parameters) == 0)
                    {
                        DBUtils.Execute(ctx, "INSERT INTO T_SEC_FUNCPERMISSIONENTRY (FITEMID, FPERMISSIONITEMID, FPERMISSIONSTATUS) VALUES (@permission, @item, @status)", parameters);
                    }
                }
            }
        }

        /// <summary>the key of the role's permission row for the object, added where there is none</summary>
        private static object PermissionRow(Context ctx, long roleId, string objectId)
        {
            List<SqlParam> parameters = new List<SqlParam> { new SqlParam("@role", DbType.Int64, roleId), new SqlParam("@object", DbType.String, objectId) };
            DataTable rows = DBUtils.ExecuteDataSet(ctx, "SELECT FITEMID FROM T_SEC_FUNCPERMISSION WHERE FROLEID = @role AND FOBJECTTYPEID = @object", parameters).Tables[0];
            if (rows.Rows.Count > 0)
            {
                return rows.Rows[0][0];
            }
            DBUtils.Execute(ctx, "INSERT INTO T_SEC_FUNCPERMISSION (FITEMID, FROLEID, FOBJECTTYPEID) SELECT IFNULL(MAX(FITEMID), 0) + 1, @role, @object FROM T_SEC_FUNCPERMISSION", parameters);
            return DBUtils.ExecuteDataSet(ctx, "SELECT FITEMID FROM T_SEC_FUNCPERMISSION WHERE FROLEID = @role AND FOBJECTTYPEID = @object", parameters).Tables[0].Rows[0][0];
        }

        /// <summary>a condition on the organization column that keeps the organizations not forbidden</summary>
        public string GetForbiddenOrgFilter(Context ctx, string orgFieldName)
        {
            return string.Format("{0} NOT IN (SELECT FORGID FROM T_ORG_ORGANIZATIONS WHERE FFORBIDSTATUS = 'B')", orgFieldName);
        }
    }
}
