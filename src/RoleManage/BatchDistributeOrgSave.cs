/*
 * After a save, rejects an empty entity array, then syncs each saved user's role memberships and
 * clears that user's permission cache, in that order. SaveOrg hands one shared SQL list to
 * SynchRoleData for every user, and SynchRoleData appends DELETE and INSERT statements for
 * T_SEC_ROLEUSER to it. The list then runs as a single batch. When the post-role integration
 * setting enables automatic grouping, the users are reloaded and saved again. Any failure in that
 * step is logged, not thrown. Role metadata for SEC_KDRoles is loaded once per call and reused for
 * every user.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.ServicePlugIn.RoleManage
{
    /// <summary>
    /// 保存时，同步用户的角色关系并清除用户缓存。
    /// </summary>
    public class BatchDistributeOrgSave : Kingdee.BOS.Core.DynamicForm.PlugIn.AbstractOperationServicePlugIn
    {
  
        /// <summary>
        /// 保存/更新数据
        /// </summary>
        /// <param name="e"></param>
        /// <remarks>
        /// 事务外执行
        /// </remarks>
        public override void EndOperationTransaction(Kingdee.BOS.Core.DynamicForm.PlugIn.Args.EndOperationTransactionArgs e)
        {
            // A null or empty entity array throws before any work, so neither the role sync nor
            // the cache clearing runs.
            if (e.DataEntitys == null || e.DataEntitys.Length == 0)
            {
                throw new ArgumentNullException(ResManager.LoadKDString("对象为空", "002006030002503", SubSystemType.SYS, new object[0]));
            }
            // Caches are cleared only after SaveOrg has executed its batch, so the clearing
            // follows the role changes written for these users.
            SaveOrg(e);
            ClearUserCache(e);
            base.EndOperationTransaction(e);
        }

        /// <summary>
        /// 保存角色分配的组织
        /// </summary>
        /// <param name="dataEntity"></param>
        private void SaveDistributOrg(DynamicObject dataEntity)
        {
            //单据角色分录
            var roleEntity = this.BusinessInfo.GetEntity("FEntityRole");
            var roleCol = (DynamicObjectCollection)roleEntity.DynamicProperty.GetValue(dataEntity);
            string[] roleIds = roleCol.Select(t => t["FRoleID_Id"].ToString()).ToArray();
            var orgEntity = this.BusinessInfo.GetEntity("FEntityOrg");
            var orgCol = (DynamicObjectCollection)orgEntity.DynamicProperty.GetValue(dataEntity);

            ISaveService saveService = ServiceFactory.GetSaveService(this.Context);
            IViewService viewService = ServiceFactory.GetViewService(this.Context);

            var orgProps = new List<SelectorItemInfo>();
            orgProps.Add(new SelectorItemInfo("FId"));
            orgProps.Add(new SelectorItemInfo("FName"));
            OQLFilter filter = new OQLFilter();
            OQLFilterHeadEntityItem filterRoleId = new OQLFilterHeadEntityItem();
            filterRoleId.FilterString = string.Format(" FROLEID IN ({0})", string.Join(",", roleIds));
            filter.Add(filterRoleId);
            var Meta = ServiceFactory.GetMetaDataService(this.Context);
            var fm = Meta.Load(Context, "SEC_DistributeOrg4Role", true) as FormMetadata;
            BusinessInfo ml = fm.BusinessInfo;
            var distributeOrgRole = viewService.Load(Context, ml, orgProps, filter).ToList();

            //数据验证
            foreach (var role in roleCol)
            {
                //找到此对象的数据
                var ds = distributeOrgRole.FirstOrDefault(t => t["FRoleID"] == role["FRoleID"]);
                foreach (var org in orgCol)
                {
                    if (ds == null)
                    {
                        ds = new DynamicObject(ml.GetDynamicObjectType());
                        var FRoleIDProperty = this.BusinessInfo.GetField("FRoleID").DynamicProperty;
                        FRoleIDProperty.SetValue(ds, role["FRoleID"]);
                        distributeOrgRole.Add(ds);
                    }
                    var entity = this.BusinessInfo.GetEntity("FEntityOrg");
                    var Orgs = (DynamicObjectCollection)orgEntity.DynamicProperty.GetValue(ds);
                    if (Orgs.FirstOrDefault(t => t["FOrgID"] == org["FOrgID"]) == null)//避免重复
                    {
                        DynamicObject orgType = new DynamicObject(entity.DynamicObjectType);
                        var FOrgIDProperty = this.BusinessInfo.GetField("FOrgID").DynamicProperty;
                        FOrgIDProperty.SetValue(orgType, org["FOrgID"]);
                        Orgs.Add(orgType);
                    }
                }
            }
            //保存
            saveService.Save(Context, distributeOrgRole.ToArray());
        }

        private void ClearUserCache(Kingdee.BOS.Core.DynamicForm.PlugIn.Args.EndOperationTransactionArgs e)
        {
            // Makes one ClearUserCache call per saved entity, each with a one-item list holding
            // that entity's Id; three saved users mean three calls.
            IPermissionService permissionService = ServiceHelper.GetService<IPermissionService>();
            foreach (var dy in e.DataEntitys)
            {
                permissionService.ClearUserCache(this.Context, new List<string> { dy["Id"].ToString() });
            }
        }

        #region 角色同步至基础资料成员
        /// <summary>
        /// 角色保存至基础资料
        /// 需要处理：成员同步到角色
        /// </summary>
        /// <param name="e"></param>
        private void SaveOrg(Kingdee.BOS.Core.DynamicForm.PlugIn.Args.EndOperationTransactionArgs e)
        {
            // With no current organization (ID zero or below), the role sync and the group re-save
            // are both skipped, but the caller still clears the caches.
            long orgid = Convert.ToInt64(this.Context.CurrentOrganizationInfo.ID);
            if (orgid <= 0)
            {
                return;
            }

            // Collects statements from every user. SynchRoleData only appends to it, and nothing
            // reaches the database until the batch below.
            List<SqlObject> sqlList;
            sqlList = new List<SqlObject>();
            var roleBusinessInfo = GetRoleBusinessInfo();
            var userIds = new List<long>();
            foreach (var dy in e.DataEntitys)
            {
                var userID = Convert.ToInt64(dy["Id"]); //用户ID
                userIds.Add(userID);
                SynchRoleData(dy, roleBusinessInfo, sqlList);
            }

            // All queued deletes and inserts for all users run in one ExecuteBatch call. If
            // nothing was queued, no database call is made.
            if (sqlList.Count > 0)
            {
                DBUtils.ExecuteBatch(this.Context, sqlList);
            }

            // The role batch has already executed, so an exception here is logged and the
            // operation continues to the cache clearing.
            try
            {
                var setting = ServiceFactory.GetService<IStaffPostAboutService>(this.Context).GetPostRoleIntegrationConfig(this.Context);

                if (!setting.IsAutoSetGroup)
                {
                    return;
                }
                var userList = ServiceFactory.GetService<IStaffPostAboutService>(this.Context).GetExtUesrId(this.Context);
                // Drops users that GetExtUesrId returns. For example, saved users 1, 2 and 3 with
                // a returned list of {2} leave 1 and 3. If every user is dropped, nothing is
                // reloaded.
                userIds = userIds.Where(a => !userList.Contains(a)).ToList();
                if (userIds.Count() == 0) return;
                // Reloads the remaining users by FUSERID and saves them again under SEC_User
                // metadata through the standard save service.
                var selectUser = ServiceFactory.GetViewService(this.Context).Load(this.Context, "SEC_User", null, OQLFilter.CreateHeadEntityFilter(string.Format("FUSERID in ({0})  ", string.Join<long>(",", userIds))));
                var frm = ServiceFactory.GetMetaDataService(this.Context).Load(this.Context, "SEC_User", true) as FormMetadata;
                ServiceFactory.GetSaveService(this.Context).Save(this.Context, frm.BusinessInfo, selectUser, null, "");
            }
            catch (Exception ex)
            {
                LoggerWithContext.Error(this.Context, "BOS SaveOrg", ex.Message, ex);
            }
        }

        /// <summary>
        /// 角色获取基础资料-用户组织关系
        /// </summary>
        /// <param name="data"></param>
        /// <param name="roleBusinessInfo"></param>
        /// <param name="saveObjects"></param>
        public void SynchRoleData(DynamicObject data, BusinessInfo roleBusinessInfo, List<SqlObject> saveObjects)
        {
            var userId = Convert.ToInt64(data["Id"]);
            var dyOrgPro = (DynamicObjectCollection)data["Userorg"];
            // Flattens the EntityRole rows of every Userorg row into role ids. For example, org A
            // with roles {5,7} and org B with role {7} give [5,7,7].
            var roleIds = dyOrgPro.SelectMany(p => (DynamicObjectCollection)p["EntityRole"], (p, p1) => Convert.ToInt64(p1["FRoleID_Id"])).ToList();

            //删除角色以前的用户组织关系
            IViewService viewService = ServiceHelper.GetService<IViewService>();
            // Loads every role whose role-user rows filter on this user's FUserId.
            var userRole = viewService.Load(this.Context, roleBusinessInfo.GetDynamicObjectType(), new QueryBuilderParemeter
            {
                FormId = "SEC_KDRoles",
                FilterClauseWihtKey = string.Format("FUserId={0}", userId)
            });
            foreach (var role in userRole)
            {
                // Roles still assigned to the user are kept. For every other role, each RoleUser
                // row belonging to this user gets a DELETE by its entry id.
                if (roleIds.Contains(Convert.ToInt64(role["Id"]))) continue;
                var roleUser = (DynamicObjectCollection)role["RoleUser"];
                for (int i = roleUser.Count - 1; i >= 0; i--)
                {
                    if (Convert.ToInt64(roleUser[i]["UserId_Id"]) != userId)
                    {
                        continue;
                    }
                    saveObjects.Add(new SqlObject("DELETE FROM T_SEC_ROLEUSER WHERE FEntityID=@FEntityID",
                    new SqlParam("@FEntityID", DbType.Int64, roleUser[i]["Id"])));
                }
            }
            // With no roles assigned, only the deletions above are queued and no inserts are
            // built.
            if (ListUtils.IsEmpty(roleIds)) return;
            //保存数据部分
            object[] keys = new object[roleIds.Count];
            for (int i = 0; i < roleIds.Count; i++)
            {
                keys[i] = roleIds[i];
            }
            Dictionary<DynamicObject, object> orgrole = new Dictionary<DynamicObject, object>();
            //重新添加
            var addOrgUser = viewService.Load(this.Context, keys, roleBusinessInfo.GetDynamicObjectType());
            foreach (var roleUser in addOrgUser)
            {
                var RoleUser = (DynamicObjectCollection)roleUser["RoleUser"];
                var newOrgUsers = RoleUser.Where(p => Convert.ToInt64(p["UserId_Id"]) == userId);
                // A role that already lists the user is left alone, so saving the same assignments
                // again queues no duplicate rows.
                if (ListUtils.IsEmpty(newOrgUsers))
                {
                    DynamicObject orgdata = new DynamicObject(RoleUser.DynamicCollectionItemPropertyType);
                    orgdata["UserId_Id"] = userId;
                    RoleUser.Add(orgdata);
                    // Maps each new row to its owning role id, which later fills FROLEID in the
                    // INSERT.
                    orgrole.Add(orgdata, roleUser["Id"]);
                }
            }
            if (!ListUtils.IsEmpty(orgrole))
            {
                var dyType = orgrole.First().Key.DynamicObjectType;
                var seq = new SequenceReader(Context);
                // Gives the new rows their Id values from the sequence before the INSERTs read
                // org.Key["Id"] as FENTITYID.
                seq.AutoSetPrimaryKey(orgrole.Keys, dyType);
                foreach (var org in orgrole)
                {
                    // The rows added to RoleUser above are never saved through the role object.
                    // They exist only to supply entry id, role id and user id to these INSERT
                    // statements.
                    saveObjects.Add(new SqlObject("INSERT INTO [T_SEC_ROLEUSER]\r\n                                   ([FENTITYID]\r\n                                   ,[FROLEID]\r\n                                   ,[FUSERID])\r\n                             VALUES\r\n                                   (@FENTITYID\r\n                                   ,@FROLEID\r\n                                   ,@FUSERID)",
                    new List<SqlParam> { new SqlParam("@FEntityID", DbType.Int64, org.Key["Id"]),
                    new SqlParam("@FROLEID", DbType.Int64, org.Value),new SqlParam("@FUSERID", DbType.Int64, org.Key["UserId_Id"])}));
                }
            }
        }

        private BusinessInfo GetRoleBusinessInfo()
        {
            // Loaded once per SaveOrg call and passed to SynchRoleData for every user.
            var meta = new MetaDataService();
            return (meta.Load(this.Context, "SEC_KDRoles", true) as FormMetadata).BusinessInfo;
        }
        #endregion
    }
}
