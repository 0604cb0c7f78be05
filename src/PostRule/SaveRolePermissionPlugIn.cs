/*
 * Keeps role-to-application-group permission mappings in step with saved role permission records
 * when the post-role integration's role switch is on. BeforeDoSaveExecute loads the
 * comma-separated FAppGroup list stored in BOS_ROLEPERMISSIONINTEGRATION for each record into
 * _oldGroupAppList. After the transaction, each saved record is either added in full or compared
 * against that snapshot. Both paths write an update log entry through PostRoleMapHelper next to
 * the RolePermissionHelper call.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Core.Utils;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.ServicePlugIn.PostRule
{
  public class SaveRolePermissionPlugIn : AbstractOperationServicePlugIn
  {
    /// <summary>
    /// Maps each record id to the group codes stored before this save. Only records that already
    /// have a stored row get an entry.
    /// </summary>
    Dictionary<string, List<string>> _oldGroupAppList;
    public override void BeforeDoSaveExecute(BeforeDoSaveExecuteEventArgs e)
    {
      if (e.DataEntities == null || e.DataEntities.Length == 0)
        throw new ArgumentNullException(ResManager.LoadKDString("对象为空", "002006030002503", SubSystemType.BOS, new object[0]));
      _oldGroupAppList = GetGroupAppList(e.DataEntities);
      base.BeforeDoSaveExecute(e);
    }

    public override void AfterExecuteOperationTransaction(AfterExecuteOperationTransaction e)
    {
      base.AfterExecuteOperationTransaction(e);

      var integrationConfig = ServiceFactory.GetService<IStaffPostAboutService>(this.Context).GetPostRoleIntegrationConfig(this.Context);
      if (!integrationConfig.IsAutoSetRole)
        return;
      foreach (DynamicObject item in e.DataEntitys)
      {
        string curRollId = ObjectUtils.GetString(item["id"]);
        // A record missing from the snapshot gives null and is saved as new.
        var oldGroupApp = _oldGroupAppList.FirstOrDefault(a => a.Key == curRollId).Value;
        if (oldGroupApp == null || oldGroupApp.Count() == 0)
          SaveNewRolePermiss(item);
        else
          UpdateRolePermiss(item, oldGroupApp);
      }

    }

    void SaveNewRolePermiss(DynamicObject curRolePermiss)
    {
      DynamicObject roleInfo = curRolePermiss["FRoleId"] as DynamicObject;
      if (roleInfo == null)
        return;
      long roleId = long.Parse(ObjectUtils.GetString(roleInfo["Id"]));
      string roleName = ObjectUtils.GetString(roleInfo["FName"]);
      // Groups are split on commas and empty entries are dropped. So "A,,B" gives [A, B], and an
      // empty field gives nothing, which returns before any log or mapping write.
      List<string> groupApp = ObjectUtils.GetString(curRolePermiss["FAppGroup"]).Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
      if (groupApp.Count == 0)
        return;

      string msg = string.Format(ResManager.LoadKDString("添加角色【{0}】的角色许可映射关系:", "00215142030035737", SubSystemType.BOS, new object[0]), roleName);
      PostRoleMapHelper.SaveUpdateLog(this.Context, ResManager.LoadKDString("新增角色许可映射关系", "00215142030035736", SubSystemType.BOS, new object[0]), string.Format(ResManager.LoadKDString("角色ID:{0}", "00215142030035695", SubSystemType.BOS, new object[0]), ObjectUtils.GetString(roleId)), ResManager.LoadKDString("成功", "00215142030035700", SubSystemType.BOS, new object[0]), msg);
      RolePermissionHelper.AddRolePremissionMap(this.Context, roleId, groupApp);
    }

    void UpdateRolePermiss(DynamicObject curRolePermiss, List<string> oldGroupApp)
    {
      DynamicObject roleInfo = curRolePermiss["FRoleId"] as DynamicObject;
      if (roleInfo != null)
      {
        long roleId = long.Parse(ObjectUtils.GetString(roleInfo["Id"]));
        string roleName = ObjectUtils.GetString(roleInfo["FName"]);
        List<string> curGroupApp = ObjectUtils.GetString(curRolePermiss["FAppGroup"]).Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
        // Groups are compared by exact string match. For example, current [A,B] against old [B,C]
        // gives new [A] and deleted [C].
        var newGroupApp = curGroupApp.Where(a => !oldGroupApp.Any(b => b == a)).ToList();
        var delGroupApp = oldGroupApp.Where(a => !curGroupApp.Any(b => b == a)).ToList();
        // Both lists go to a single UpdateRolePermissionMap call, even when both are empty, and a
        // log entry follows.
        RolePermissionHelper.UpdateRolePermissionMap(this.Context, roleId, delGroupApp, newGroupApp);
        PostRoleMapHelper.SaveUpdateLog(this.Context, ResManager.LoadKDString("修改角色许可映射关系", "00215142030035738", SubSystemType.BOS), string.Format(ResManager.LoadKDString("角色ID:{0}", "00215142030035695", SubSystemType.BOS), ObjectUtils.GetString(roleId)), ResManager.LoadKDString("成功", "00215142030035700", SubSystemType.BOS), string.Format(ResManager.LoadKDString("修改角色【{0}】的角色许可映射关系:", "00215142030035739", SubSystemType.BOS), roleName));
      }
    }

    /// <summary>
    /// 获取映射关系
    /// </summary>
    /// <param name="RoleInfolist"></param>
    /// <returns></returns>
    Dictionary<string, List<string>> GetGroupAppList(DynamicObject[] RoleInfolist)
    {
      Dictionary<string, List<string>> keyValue = new Dictionary<string, List<string>>();
      foreach (var item in RoleInfolist)
      {
        string id = ObjectUtils.GetString(item["ID"]);
        DynamicObject[] load = ServiceFactory.GetViewService(this.Context).Load(this.Context, "BOS_ROLEPERMISSIONINTEGRATION", null, OQLFilter.CreateHeadEntityFilter($"FID='{id?.Replace("'", "''")}'  "));
        if (load != null && load.Count() > 0)
        {
          // Empty entries are not removed here, so a stored empty FAppGroup becomes one empty
          // string. Its Count of 1 sends that record down the update path instead of the new one.
          var groupApp = ObjectUtils.GetString(load[0]["FAppGroup"]).Split(',').ToList();
          // If an id repeats in the batch, its first snapshot is kept.
          if (!keyValue.ContainsKey(id))
          {
            keyValue.Add(id, groupApp);
          }
        }

      }
      return keyValue;
    }

  }
}
