/*
 * Removes the role assignments behind deleted post-role mapping records. Before the delete
 * transaction it reads the post-role integration config and loads the full BOS_POSTROLEMAP record
 * for each selected id into _RolePermissList. After the transaction, only when IsAutoSetRole is
 * on, it deletes each loaded post's roles in its organization through PostRoleMapHelper and logs
 * the change. The before step must run first, since the after step reads both _config and the
 * records it stored.
 */
using Kingdee.BOS;
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Objects.Post;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.ServicePlugIn.PostRule
{
    public class DeletePostRoleMapPlugIn : AbstractOperationServicePlugIn
    {

        private PostRoleConfig _config;
        /// <summary>
        /// Keyed by record id with one loaded record per id; filled before the transaction so the
        /// data is still at hand after the delete.
        /// </summary>
        Dictionary<string, DynamicObject> _RolePermissList;

        public override void BeforeExecuteOperationTransaction(BeforeExecuteOperationTransaction e)
        {
            // Runs at the start of each before step, so every operation reads the current config.
            this.Initconfig(this.Context);

            List<string> IdList = new List<string>();
            foreach (ExtendedDataEntity selectedRow in e.SelectedRows)
            {
                DynamicObject dataEntity = selectedRow.DataEntity;
                // Rows without an "id" property are skipped.
                if (dataEntity != null && dataEntity.Contains("id"))
                {
                    string Id = ObjectUtils.GetString(dataEntity["id"]);
                    IdList.Add(Id);
                }
            }

            // Records are loaded whether or not IsAutoSetRole is on; the flag is checked only
            // after the transaction.
            _RolePermissList = GetPostList(IdList);
            base.BeforeExecuteOperationTransaction(e);
        }

        public override void AfterExecuteOperationTransaction(AfterExecuteOperationTransaction e)
        {
            base.AfterExecuteOperationTransaction(e);

            if (_config.IsAutoSetRole)
            {
                foreach (var kvp in this._RolePermissList)
                {
                    DeletePostRole(kvp.Value);
                }
            }
        }

        #region 删除岗位角色映射规则
        /// <summary>
        /// The organization comes from the post's UseOrgId_Id and the role ids from each entry
        /// row's FRoleId_Id, parsed with long.Parse, so a non-numeric value throws. A record
        /// without a post object or without entry rows changes nothing and writes no log.
        /// </summary>
        private void DeletePostRole(DynamicObject delPostRole)
        {
            string id = ObjectUtils.GetString(delPostRole["ID"]);
            string postId = ObjectUtils.GetString(delPostRole["FPOSTID_ID"]);
            DynamicObject hrPosttype = delPostRole["FPOSTID"] as DynamicObject;
            if (hrPosttype != null)
            {
                long orgId = long.Parse(ObjectUtils.GetString(hrPosttype["UseOrgId_Id"]));
                List<long> roleId = new List<long>();
                DynamicObjectCollection detailPermiss = (DynamicObjectCollection)delPostRole["Entity"];

                foreach (DynamicObject item in detailPermiss)
                {
                    roleId.Add(long.Parse(ObjectUtils.GetString(item["FRoleId_Id"])));
                }

                if (roleId.Count > 0)
                {
                    //岗位和所属组织 删除对应的角色集合。  删除映射关系
                    PostRoleMapHelper.DeletePostRule(base.Context, postId, orgId, roleId);
                    // The log entry is written only after the mappings for at least one role were
                    // deleted.
                    string postName = ObjectUtils.GetString(hrPosttype["NAME"]); 
                    PostRoleMapHelper.SaveUpdateLog(base.Context, ResManager.LoadKDString("删除岗位角色映射关系", "00215142030035712", SubSystemType.BOS), String.Format(ResManager.LoadKDString("岗位ID:{0}", "00215142030035713", SubSystemType.BOS), postId), ResManager.LoadKDString("成功", "00215142030035700", SubSystemType.BOS), String.Format(ResManager.LoadKDString("删除岗位【{0}】的岗位角色映射关系:", "00215142030035714", SubSystemType.BOS), postName));
                }

            }
        }
        #endregion

        #region 根据岗位列表获取删除岗位角色信息
        /// <summary>
        /// Loads each id separately with a head filter on FID, doubling single quotes, and keeps
        /// the first record returned; repeated ids and ids with no record are skipped, e.g.
        /// ["10","10","11"] with no record for 11 gives one entry for "10".
        /// </summary>
        private Dictionary<string, DynamicObject> GetPostList(List<string> IdList)
        {
            var list = new Dictionary<string, DynamicObject>();
            foreach (var currentId in IdList)
            {
                var RolePermitData = Kingdee.BOS.Contracts.ServiceFactory.GetViewService(Context).Load(Context, "BOS_POSTROLEMAP", null, OQLFilter.CreateHeadEntityFilter(string.Format("FID='{0}'  ", currentId.Replace("'", "''")))) as DynamicObject[];
                if (RolePermitData != null && RolePermitData.Count() > 0 && !list.ContainsKey(currentId))
                {
                    list.Add(currentId, RolePermitData[0]);
                }
            }
            return list;
        }

        #endregion

        #region 初始化配置信息
        public void Initconfig(Context ctx)
        {
            //读取岗位角色映射服务 
            _config = Kingdee.BOS.Contracts.ServiceFactory.GetService<IStaffPostAboutService>(ctx).GetPostRoleIntegrationConfig(ctx);
        }

        #endregion



    }
}
