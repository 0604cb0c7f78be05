/*
 * Keeps the post-to-role mapping in step with saved post-role records when the post-role
 * integration's role switch is on. Before the save, the role list already stored in
 * BOS_POSTROLEMAP for each record is read and cached in _oldPostIdList. After the transaction,
 * each saved record is checked against that cache. A record with no cached roles is treated as new
 * and all its roles are added; otherwise only the roles that changed are deleted or added.
 * BeforeDoSaveExecute must fill the cache before AfterExecuteOperationTransaction reads it.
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
  public class SavePostRoleMapPlugIn : AbstractOperationServicePlugIn
  {
    /// <summary>
    /// Maps each post id to the role ids stored before this save. It is set for each operation in
    /// BeforeDoSaveExecute and read after the transaction.
    /// </summary>
    Dictionary<string, List<long>> _oldPostIdList;

    public override void BeforeDoSaveExecute(BeforeDoSaveExecuteEventArgs e)
    {
      if (e.DataEntities == null || e.DataEntities.Length == 0)
        throw new ArgumentNullException(ResManager.LoadKDString("对象为空", "002006030002503", SubSystemType.BOS, new object[0]));
      // The snapshot is taken before the save writes, so it holds the earlier role list and not
      // the one being saved.
      _oldPostIdList = GetPostList(e.DataEntities);
      base.BeforeDoSaveExecute(e);
    }

    public override void AfterExecuteOperationTransaction(AfterExecuteOperationTransaction e)
    {
      base.AfterExecuteOperationTransaction(e);
      //获取岗位与角色集成配置
      var integrationConfig = ServiceFactory.GetService<IStaffPostAboutService>(this.Context).GetPostRoleIntegrationConfig(this.Context);
      //如果岗位同步角色开关为false,返回
      if (!integrationConfig.IsAutoSetRole)
        return;

      if (e.DataEntitys != null && e.DataEntitys.Count() > 0)
      {
        foreach (DynamicObject item in e.DataEntitys)
        {
          string curPostId = ObjectUtils.GetString(item["Id"]);
          // When the key is missing, FirstOrDefault returns a default pair whose Value is null, so
          // a post absent from the snapshot takes the new path.
          List<long> oldRoleIdList = _oldPostIdList.FirstOrDefault(a => a.Key == curPostId).Value;
          if (oldRoleIdList == null || oldRoleIdList.Count() == 0)
            SaveNewPostRole(item);
          else
            UpdatePostRole(item, oldRoleIdList);
        }
      }
    }

    /// <summary>
    /// 新建时保存映射关系
    /// </summary>
    /// <param name="curPostRole"></param>
    void SaveNewPostRole(DynamicObject curPostRole)
    {
      if (curPostRole != null)
      {
        DynamicObject curPost = curPostRole["FPostId"] as DynamicObject;
        if (curPost != null)
        {
          string curPostId = ObjectUtils.GetString(curPost["Id"]);
          // long.Parse throws if the use-organization id text is not numeric, which stops the loop
          // for the records that remain.
          long orgId = long.Parse(ObjectUtils.GetString(curPost["UseOrgId_Id"]));
          List<long> pRoleIdList = new List<long>();
          DynamicObjectCollection pRoleEntity = curPostRole["Entity"] as DynamicObjectCollection;
          foreach (DynamicObject roleItem in pRoleEntity)
            pRoleIdList.Add(long.Parse(ObjectUtils.GetString(roleItem["FRoleId_ID"])));
          // A post with no role rows adds nothing.
          if (pRoleIdList.Count == 0)
            return;
          PostRoleMapHelper.AddPostRoleMap(this.Context, curPostId, orgId, pRoleIdList);
        }
      }

    }

    /// <summary>
    /// 修改时保存映射关系
    /// </summary>
    /// <param name="curPostRole"></param>
    void UpdatePostRole(DynamicObject curPostRole, List<long> oldRoleList)
    {
      if (curPostRole != null)
      {
        DynamicObject curPost = curPostRole["FPostId"] as DynamicObject;

        string curPostId = ObjectUtils.GetString(curPost["Id"]);
        long orgId = long.Parse(ObjectUtils.GetString(curPost["UseOrgId_Id"]));
        List<long> curRoleList = new List<long>();
        DynamicObjectCollection curPostRolEntity = curPostRole["Entity"] as DynamicObjectCollection;
        foreach (DynamicObject item in curPostRolEntity)
          curRoleList.Add(long.Parse(ObjectUtils.GetString(item["FRoleId_ID"])));
        // The lists are compared in both directions. For example, current [1,2,3] and old [2,4]
        // give new [1,3] and deleted [4], and the shared role 2 is left alone.
        var newRoleList = curRoleList.Where(a => !oldRoleList.Contains(a)).ToList();
        var delRollList = oldRoleList.Where(a => !curRoleList.Contains(a)).ToList();
        // Deletions run before additions. When the two lists hold the same roles, neither helper
        // is called.
        if (delRollList.Count > 0)
        {
          //删除映射关系
          PostRoleMapHelper.DeletePostRule(this.Context, curPostId, orgId, delRollList);
        }
        //新增映射关系
        if (newRoleList.Count > 0)
          PostRoleMapHelper.AddPostRoleMap(this.Context, curPostId, orgId, newRoleList);
      }
    }

    /// <summary>
    /// 获取岗位角色信息
    /// </summary>
    /// <param name="postInfolist"></param>
    /// <returns></returns>
    Dictionary<string, List<long>> GetPostList(DynamicObject[] postInfolist)
    {
      Dictionary<string, List<long>> keyValue = new Dictionary<string, List<long>>();
      foreach (var item in postInfolist)
      {
        string postId = ObjectUtils.GetString(item["ID"]);
        List<long> roleIdlist = new List<long>();
        // Loads the stored mapping by FID. Single quotes are doubled so the id can sit inside the
        // quoted filter literal.
        DynamicObject[] load = ServiceFactory.GetViewService(this.Context).Load(this.Context, "BOS_POSTROLEMAP", null, OQLFilter.CreateHeadEntityFilter($"FID='{postId?.Replace("'", "''")}'  "));
        if (load != null && load.Count() > 0)
        {
          DynamicObject curPostInfo = load[0]["FPOSTID"] as DynamicObject;
          // When the stored record has no FPOSTID reference, the role list stays empty and the
          // post is later treated as new.
          if (curPostInfo != null)
          {
            DynamicObjectCollection curRoleCollection = (DynamicObjectCollection)load[0]["Entity"];
            foreach (DynamicObject roleItem in curRoleCollection)
            {
              roleIdlist.Add(long.Parse(ObjectUtils.GetString(roleItem["FRoleId_Id"])));
            }
          }
        }
        // If a post id repeats in the batch, its first snapshot is kept.
        if (!keyValue.ContainsKey(postId))
        {
          keyValue.Add(postId, roleIdlist);
        }
      }
      return keyValue;
    }
  }
}
