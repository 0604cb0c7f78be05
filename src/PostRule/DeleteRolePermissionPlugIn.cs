/*
 * Removes the user-group and application mappings tied to deleted role-permission integration
 * records. Before the delete transaction, and only when the integration config has IsAutoSetGroup
 * on, it loads each selected record from BOS_ROLEPERMISSIONINTEGRATION into _oldGroupAppList.
 * After the transaction it reads the config again and, if the flag is still on, passes each
 * record's role id and FAppGroup list to RolePermissionHelper.DelRolePermissionMap and logs the
 * change.
 */
using Kingdee.BOS;
using Kingdee.BOS.App;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Util;
using System;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Core.Enums;


namespace Kingdee.BOS.App.ServicePlugIn.PostRule
{
    public class DeleteRolePermissionPlugIn : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// Keyed by record id; set only in the before step and only when IsAutoSetGroup is on.
        /// </summary>
        Dictionary<string, DynamicObject> _oldGroupAppList;

        /// <summary>
        /// 删除许可记录时，判断用户组是否存在，存在时关联删除。
        /// </summary>
        /// <param name="e"></param>
        public override void BeforeExecuteOperationTransaction(BeforeExecuteOperationTransaction e)
        {
            var config = Kingdee.BOS.Contracts.ServiceFactory.GetService<IStaffPostAboutService>(this.Context).GetPostRoleIntegrationConfig(this.Context);

            // The base handler runs before the flag check, so it runs even when nothing is loaded.
            base.BeforeExecuteOperationTransaction(e);

            List<string> RoleInfolist = new List<string>() { };

            if (!config.IsAutoSetGroup)
            {
                return;
            }
            foreach (ExtendedDataEntity selectedRow in e.SelectedRows)
            {
                DynamicObject dataEntity = selectedRow.DataEntity;
                // Rows without an "id" property are skipped.
                if (dataEntity != null && dataEntity.Contains("id"))
                {
                    string id = ObjectUtils.GetString(dataEntity["id"]);
                    RoleInfolist.Add(id);
                }
            }

            _oldGroupAppList = GetGroupAppList(RoleInfolist);

        }

        /// <summary>
        /// Re-reads the config rather than keeping the one from the before step.
        /// </summary>
        public override void AfterExecuteOperationTransaction(AfterExecuteOperationTransaction e)
        {
            base.AfterExecuteOperationTransaction(e);
            var config = Kingdee.BOS.Contracts.ServiceFactory.GetService<IStaffPostAboutService>(this.Context).GetPostRoleIntegrationConfig(this.Context);
            if (!config.IsAutoSetGroup)
            {
                return;
            }
            foreach (var kvp in this._oldGroupAppList)
            {
                DelRolePremiss(kvp.Value);
            }
        }

        #region 删除角色对应角色权限映射
        /// <summary>
        ///  通过角色计算出需要删除用户组 和 系统设置的应用。 
        /// </summary>
        /// <param name="curRolePermission"></param>

        private void DelRolePremiss(DynamicObject curRolePermission)
        {

            List<string> delGroupApps = new List<string>();
            // FAppGroup holds comma-separated entries: "A,B" gives ["A","B"], and an empty value
            // gives a single empty string, which is still passed on.
            delGroupApps = ObjectUtils.GetString(curRolePermission["FAppGroup"]).Split(',').ToList();

            // long.Parse throws when the record holds no numeric role id.
            long roleId = long.Parse(ObjectUtils.GetString(curRolePermission["FRoleId_Id"]));
            RolePermissionHelper.DelRolePermissionMap(Context, roleId, delGroupApps);

            object role = curRolePermission["FRoleId"];
            // The mappings are removed even when the role object is missing; only the log entry
            // depends on it.
            if (role != null)
            {
                string roleName = ObjectUtils.GetString(((DynamicObject)role)["FNAME"]);
                PostRoleMapHelper.SaveUpdateLog(Context, ResManager.LoadKDString("删除角色许可映射关系", "00215142030035715", SubSystemType.BOS), String.Format(ResManager.LoadKDString("角色ID:{0}", "00215142030035695", SubSystemType.BOS), roleId), ResManager.LoadKDString("成功", "00215142030035700", SubSystemType.BOS), String.Format(ResManager.LoadKDString("删除角色【{0}】的角色许可映射关系成功", "00215142030035812", SubSystemType.BOS), roleName));
            }
        }
        #endregion


        #region 根据角色权限列表获取删除对象信息
        /// <summary>
        ///  根据角色权限列表获取删除对象信息
        /// </summary>
        /// <param name="RoleInfolist"></param>
        /// <returns></returns>

        private Dictionary<string, DynamicObject> GetGroupAppList(List<string> RoleInfolist)
        {
            // Each id is loaded separately with a head filter on FID, single quotes doubled; only
            // the first record returned is kept, and repeated ids or ids with no record add
            // nothing.
            var list = new Dictionary<string, DynamicObject>();
            foreach (var currentRoleInfo in RoleInfolist)
            {
                var RolePermitData = Kingdee.BOS.Contracts.ServiceFactory.GetViewService(Context).Load(Context, "BOS_ROLEPERMISSIONINTEGRATION", null, OQLFilter.CreateHeadEntityFilter(string.Format("FID='{0}'  ", currentRoleInfo.Replace("'", "''")))) as DynamicObject[];
                if (RolePermitData != null && RolePermitData.Count() > 0 && !list.ContainsKey(currentRoleInfo))
                {
                    list.Add(currentRoleInfo, RolePermitData[0]);
                }
            }
            return list;
        }
        #endregion

    }
}
