/*
 * After an organization save, fixes the parent of organizations saved with accounting type "1" and
 * clears organization caches. EndOperationTransaction rejects an empty save, updates FPARENTID,
 * and then clears the permission service's organization cache for the saved ids.
 * AfterExecuteOperationTransaction clears the ORG_Organizations cache for the current database
 * once the transaction has finished.
 */
namespace Kingdee.BOS.App.ServicePlugIn.Organization
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Kingdee.BOS.App.Core;
    using Kingdee.BOS.Contracts;
    using Kingdee.BOS.Core.DynamicForm.PlugIn;
    using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
    using Kingdee.BOS.Orm.DataEntity;
    using Kingdee.BOS.Resource;
    using Kingdee.BOS.Util;

    /// <summary>
    /// 组织服务端保存插件
    /// </summary>
    public class OrganizationServiceSavePlugIn : AbstractOperationServicePlugIn
    {


        

        /// <summary>
        /// 事务执行后事件
        /// </summary>
        ///<param name="e">操作执行后事件参数</param>
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            //校验对象是否为空
            if (e.DataEntitys == null || e.DataEntitys.Length == 0)
            {
                // An empty entity array throws here, so the cache clearing below is not reached.
                throw new ArgumentNullException(ResManager.LoadKDString("对象为空", "002006030002503", Kingdee.BOS.Resource.SubSystemType.BASE));
            }

            //业务组织变更为核算组织时，将下级组织的上级组织更新为自己（因为核算组织下级不能挂业务组织）
            foreach (var item in e.DataEntitys)
            {
                if (item["AcctOrgType"] != null && item["AcctOrgType"].ToString() == "1")
                {
                    long orgId = Convert.ToInt64(item["Id"]);
                    // The UPDATE targets the saved organization's own row and sets its parent to
                    // itself, and it runs only when the loaded parent differs. Example:
                    // organization 100 with ParentOrg_Id 1 gets FPARENTID 100, while one already
                    // under 100 is left alone.
                    if (Convert.ToInt64(item["ParentOrg_Id"]) != orgId)
                    {
                        string sql = "UPDATE T_ORG_ORGANIZATIONS SET FPARENTID = @OrgId WHERE FORGID=@OrgId ";
                        List<SqlParam> parameters = new List<SqlParam>();
                        // One parameter serves both @OrgId placeholders.
                        parameters.Add(new SqlParam("@OrgId", DbType.Int64, orgId));
                        DBService dbService = new DBService();
                        dbService.Execute(this.Context, sql, parameters);
                    }
                }                               
            }

         

            ClearOrganizationCache(e);

            base.EndOperationTransaction(e);
        }

        /// <summary>
        ///  事务执行完成后清除组织缓存
        /// </summary>
        /// <param name="e"></param>
        public override void AfterExecuteOperationTransaction(AfterExecuteOperationTransaction e)
        {
            base.AfterExecuteOperationTransaction(e);
            CacheUtil.ClearCache(this.Context.DBId, "ORG_Organizations");

        }


        /// <summary>
        /// 清空组织权限结构中的相关组织缓存
        /// </summary>
        /// <param name="e">操作执行后事件参数</param>
        private void ClearOrganizationCache(EndOperationTransactionArgs e)
        {
            IPermissionService permissionService = ServiceHelper.GetService<IPermissionService>();
            permissionService.ClearOrganizationCache(this.Context, e.DataEntitys.Select(p => p["Id"].ToString()).ToList());
        }
    }
}
