/*
 * Keeps role membership and user permission caches in step when organization records carrying user
 * entries are saved. Before the transaction, it collects into the instance list userIds both the
 * users named in the saved entries and the users the database currently links to those
 * organizations, so users being added and users possibly being removed are both covered. After the
 * transaction, it builds conditional insert statements for each saved organization's missing
 * user-role pairs and runs them as one batch. It then asks the permission service to clear the
 * cache for the collected users, so the begin step must run before the end step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.ServicePlugIn.Organization
{
    public class OrgUserManageSavePlugIn : AbstractOperationServicePlugIn
    {
        public override void BeginOperationTransaction(BeginOperationTransactionArgs e)
        {
            // 修改前把到销毁缓存的用户ID放入集合
            CollectChangedUser(e.DataEntitys);
            base.BeginOperationTransaction(e);
        }

        // 此集合保存需要销毁缓存的用户Id
        private List<string> userIds = new List<string>();
        /// <summary>
        /// Runs before the save is written, so the query below still sees the organization's old
        /// user links; combined with the new entries, userIds ends up holding old and new members,
        /// possibly with repeats that are removed later.
        /// </summary>
        private void CollectChangedUser(DynamicObject[] dataEntitys)
        {
            #region 01 收集存在的信息
            // Set of users already queued from the entries, used by the database pass to avoid
            // queuing them again.
            HashSet<long> newUserIds = new HashSet<long>();
            List<long> newOrgIds = new List<long>();
            foreach (DynamicObject data in dataEntitys)
            {
                newOrgIds.Add(Convert.ToInt64(data["Id"]));
                DynamicObjectCollection userOrgDyCol = data["UserOrg"] as DynamicObjectCollection;
                foreach (DynamicObject usreOrgDy in userOrgDyCol)
                {
                    var userOrgId = Convert.ToInt64(usreOrgDy["Id"]);
                    // 存在的用户Id
                    var existUserId = Convert.ToInt64(usreOrgDy["UserId_Id"]);
                    // A user id of 0 marks an entry with no user and is skipped.
                    if (existUserId != 0)
                    {
                        newUserIds.Add(existUserId);
                        this.userIds.Add(existUserId.ToString());
                    }
                }
            }
            #endregion

            #region 02 收集欲删除分录的信息
            // Only happens when no entities were passed, in which case there is nothing to query.
            if (newOrgIds.Count == 0)
            {
                return;
            }
            // Selects every user currently linked to any of the saved organizations; the ids
            // travel as one int-table parameter and are matched through fn_StrSplit's FID column
            // rather than spliced into the text.
            string cmdText = "select FUSERID from T_SEC_USERORG where EXISTS (SELECT 1 FROM TABLE(fn_StrSplit(@ORGIDS,',',1)) B WHERE B.FID=T_SEC_USERORG.FORGID) ";
            List<SqlParam> ps = new List<SqlParam>();
            // Distinct drops repeated organization ids before they are sent.
            ps.Add(new SqlParam("@ORGIDS", KDDbType.udt_inttable, newOrgIds.Distinct().ToArray()));
            using (IDataReader dr = DBUtils.ExecuteReader(this.Context, cmdText, ps))
            {
                while (dr.Read())
                {
                    var fUserId = Convert.ToInt64(dr["FUSERID"]);
                    // Adds only users not already taken from the entries; e.g. entries holding
                    // users 5 and 7 and a database returning 5, 7 and 9 leave userIds as 5, 7, 9.
                    if (!newUserIds.Contains(fUserId))
                    {
                        this.userIds.Add(fUserId.ToString());
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// An empty or null entity array throws. The role metadata is loaded once and shared by all
        /// entities, every statement goes into one list, and the cache is cleared only after the
        /// batch has run.
        /// </summary>
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            if (e.DataEntitys == null || e.DataEntitys.Length == 0)
                throw new ArgumentNullException(ResManager.LoadKDString("对象为空", "002006030002503", SubSystemType.BOS));
            #region 保存对应的数据到角色绑定用户表
            List<string> saveObjects = new List<string>();
            var roleBusinessInfo = GetRoleBusinessInfo();
            foreach (DynamicObject data in e.DataEntitys)
            {
                SynchRoleData(data, roleBusinessInfo, saveObjects);
            }
            if (saveObjects.Count > 0)
            {
                // Passing the list count as the batch size sends all statements in a single call.
                DBUtils.ExecuteBatch(this.Context, saveObjects, saveObjects.Count);
            }
            #endregion

            // 最后销毁缓存
            this.ClearUserCache();
            base.EndOperationTransaction(e);
        }

        /// <summary>
        /// Skips the service call when nothing was collected; Distinct removes users queued more
        /// than once, for example a user belonging to several saved organizations.
        /// </summary>
        private void ClearUserCache()
        {
            if (this.userIds.Count == 0)
            {
                return;
            }
            IPermissionService service = ServiceHelper.GetService<IPermissionService>();
            // 销毁缓存
            service.ClearUserCache(this.Context, this.userIds.Distinct().ToList());
        }

        /// <summary>
        /// Loads the SEC_KDRoles form metadata; its BusinessInfo supplies the dynamic object type
        /// that SynchRoleData uses to load role records.
        /// </summary>
        private BusinessInfo GetRoleBusinessInfo()
        {
            MetaDataService service = new MetaDataService();
            FormMetadata formMetadata = service.Load(this.Context, "SEC_KDRoles", true) as FormMetadata;
            return formMetadata.BusinessInfo;
        }

        /// <summary>
        /// 角色所属用户同步
        /// </summary>
        /// <param name="data"></param>
        public void SynchRoleData(DynamicObject data, BusinessInfo roleBusinessInfo, List<string> saveObjects)
        {
            IViewService viewService = ServiceHelper.GetService<IViewService>();
            // 组织所属用户
            DynamicObjectCollection userOrgDyCol = data["UserOrg"] as DynamicObjectCollection;
            // These user ids are joined straight into the role query's IN list.
            var userIdDyList = userOrgDyCol.Select(p => p["UserId_Id"]);
            // An organization with no user entries needs no role sync.
            if (userIdDyList.IsEmpty())
            {
                return;
            }
            // 根据用户id查询所属角色
            var roleObjs = viewService.Load(this.Context, roleBusinessInfo.GetDynamicObjectType(), new QueryBuilderParemeter
            {
                FormId = "SEC_KDRoles",
                FilterClauseWihtKey = "FUserId in (" + String.Join(",", userIdDyList) + ")"
            });
            // Holds a "userId_roleId" key for each link already present in a loaded role's
            // RoleUser entries; e.g. user 100 in role 3 gives "100_3".
            var roleUserDic = new Dictionary<string, bool>();
            foreach (DynamicObject roleObj in roleObjs)
            {
                // The direct cast expects the role Id to be stored as a long.
                var roleId = (long)roleObj["Id"];
                var roleUserDycol = (DynamicObjectCollection)roleObj["RoleUser"];
                foreach (DynamicObject roleUserDy in roleUserDycol)
                {
                    roleUserDic[roleUserDy["UserId_Id"] + "_" + roleId] = true;
                }
            }
            // 为对应的角色添加用户
            // 获取ID序列器，可以用来批量获取ID
            SequenceReader sequenceReader = new SequenceReader(this.Context);
            foreach (DynamicObject _userOrgDy in userOrgDyCol)
            {
                var userRoleList = _userOrgDy["UserRoleList"] as DynamicObjectCollection;
                // Entries without role selections are skipped, so no sequence ids are requested
                // for them.
                if ((_userOrgDy["UserRoleList"] != null) && userRoleList.Count > 0)
                {
                    // 用户ID
                    var userId = (long)_userOrgDy["UserId_Id"];
                    // 批量获取指定数量的id
                    var startIds = sequenceReader.GetSequence<long>("T_SEC_ROLEUSER", userRoleList.Count()).ToArray();
                    int index = 0;
                    foreach (DynamicObject roleDy in userRoleList)
                    {
                        // Built in the same userId_roleId form as the dictionary keys so the
                        // lookup matches.
                        var key = userId.ToString() + "_" + roleDy["RoleId_Id"].ToString();
                        // Pairs already on the role are skipped; the generated SQL also checks
                        // T_SEC_ROLEUSER itself before inserting.
                        if (!roleUserDic.ContainsKey(key))
                        {
                            // 不存在组织的角色里面就添加
                            saveObjects.Add(" if not exists (select a.[FENTITYID] from [T_SEC_ROLEUSER] a where a.[FROLEID]=" + roleDy["RoleId_Id"] + " and a.[FUSERID]=" + userId + " )  begin  INSERT INTO [T_SEC_ROLEUSER] ([FENTITYID],[FROLEID],[FUSERID]) VALUES (" + startIds[index] + "," + roleDy["RoleId_Id"] + "," + userId + ") end");
                            // The index moves only when an id is consumed, so inserts take the
                            // reserved ids in order.
                            index++;
                        }
                    }
                    
                }

            }

        }

    }
}
