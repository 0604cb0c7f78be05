/*
 * Re-adds the post-to-role mappings stored in BOS_POSTROLEMAP for each record in the operation,
 * after the transaction and only when the post-role integration's role switch is on. This plug-in
 * does not compare against a snapshot. Each record's stored roles are reloaded by id and passed in
 * full to AddPostRoleMap. BeforeDoSaveExecute still fills _oldPostIdList the same way as the save
 * plug-in and throws on an empty batch.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Core.Utils;
using Kingdee.BOS.App.ServicePlugIn.PostRule;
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

namespace Kingdee.BOS.App.ServicePlugIn.PostRulePermiss
{
  public class UnForbiddenPostRoleMapPlugIn : AbstractOperationServicePlugIn
  {
    /// <summary>
    /// Maps each post id to its stored role ids, filled before the save.
    /// </summary>
    Dictionary<string, List<long>> _oldPostIdList;

    public override void BeforeDoSaveExecute(BeforeDoSaveExecuteEventArgs e)
    {
      if (e.DataEntities == null || e.DataEntities.Length == 0)
        throw new ArgumentNullException(ResManager.LoadKDString("对象为空", "002006030002503", SubSystemType.BOS, new object[0]));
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
          // Every record takes the add path, whatever the snapshot holds.
          SaveNewPostRole(item);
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
        string curPostId = ObjectUtils.GetString(curPostRole["Id"]);
        // Reads the stored mapping again after the transaction instead of using the record passed
        // in. Single quotes are doubled for the filter literal.
        DynamicObject[] load = ServiceFactory.GetViewService(this.Context).Load(this.Context, "BOS_POSTROLEMAP", null, OQLFilter.CreateHeadEntityFilter($"FID='{curPostId?.Replace("'", "''")}'  "));
        if (load != null && load.Count() > 0)
        {
          DynamicObject item = load[0];
          // The post id passed to AddPostRoleMap comes from the stored FPOSTID_ID, not from the
          // record's own Id.
          string postId = ObjectUtils.GetString(item["FPOSTID_ID"]);
          // Stays 0 when the stored record has no FPostId reference, and the roles are still added
          // with that org id.
          long orgId = 0;
          DynamicObject curPost = item["FPostId"] as DynamicObject;
          if (curPost != null)
          {
            orgId = long.Parse(ObjectUtils.GetString(curPost["UseOrgId_Id"]));
          }
          List<long> pRoleIdList = new List<long>();
          DynamicObjectCollection pRoleEntity = item["Entity"] as DynamicObjectCollection;
          foreach (DynamicObject roleItem in pRoleEntity)
            pRoleIdList.Add(long.Parse(ObjectUtils.GetString(roleItem["FRoleId_ID"])));
          // A mapping with no role rows adds nothing.
          if (pRoleIdList.Count == 0)
            return;
          PostRoleMapHelper.AddPostRoleMap(this.Context, postId, orgId, pRoleIdList);
        }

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
        // Same lookup as the load in SaveNewPostRole, run once for each entity before the save.
        DynamicObject[] load = ServiceFactory.GetViewService(this.Context).Load(this.Context, "BOS_POSTROLEMAP", null, OQLFilter.CreateHeadEntityFilter($"FID='{postId?.Replace("'", "''")}'  "));
        if (load != null && load.Count() > 0)
        {
          DynamicObject curPostInfo = load[0]["FPOSTID"] as DynamicObject;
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
