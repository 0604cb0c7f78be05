using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Log;
using Kingdee.BOS.App.ServicePlugIn.PostRule;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Objects.Post;
using Kingdee.BOS.Util;


namespace Kingdee.BOS.App.ServicePlugIn.RoleManage
{
    /// <summary>
    /// Deletes a role's user mappings, permission rows, cached data, permission group mappings and
    /// post-role rows when the role is deleted.
    /// </summary>
    public class RoleDeletePlugIn : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// 执行完成后将预置角色那些配置删除
        /// </summary>
        public override void BeginOperationTransaction(BeginOperationTransactionArgs e)
        {
            List<string> lstRoles = new List<string>();
            List<SqlObject> lstSql = new List<SqlObject>();
            SqlParam param;
            foreach (DynamicObject dynamicObject in e.DataEntitys)
            {
                lstRoles.Add(dynamicObject["Id"].ToString());

                // One parameter is shared by all statements for this role. Entry tables are
                // deleted before t_sec_FieldPermission and t_sec_FuncPermission because their
                // subqueries read FItemId from those parent rows.
                param = new SqlParam("@FROLEID", System.Data.DbType.String, dynamicObject["Id"]);

                //用户角色表
                lstSql.Add(new SqlObject(
                    " DELETE FROM  t_sec_userrolemap WHERE FROLEID=@FROLEID", param));

                //字段权限明细
                lstSql.Add(new SqlObject(
                    " DELETE FROM  t_sec_FieldPermissionEntry WHERE FItemId IN"
                    + "(select FItemId from t_sec_FieldPermission where FROLEID=@FROLEID)", param));
                //字段权限
                lstSql.Add(new SqlObject(
                    " DELETE FROM  t_sec_FieldPermission WHERE FROLEID=@FROLEID", param));

                //功能权限明细
                lstSql.Add(new SqlObject(
                    " DELETE FROM  t_sec_FuncPermissionEntry WHERE FItemId IN"
                    + "(select FItemId from t_sec_FuncPermission where FROLEID=@FROLEID)", param)
                 );
                //权限动态特征属性
                lstSql.Add(new SqlObject(
                    " DELETE FROM  T_SEC_FUNCPERBASEDATARULEENTRY WHERE FITEMID IN"
                    + "(SELECT FITEMID FROM T_SEC_FUNCPERMISSION WHERE FROLEID=@FROLEID)", param)
                 );
                //权限
                lstSql.Add(new SqlObject(
                    " DELETE FROM  t_sec_FuncPermission WHERE FROLEID=@FROLEID", param));

                //系统权限
                lstSql.Add(new SqlObject(
                    " DELETE FROM  t_SEC_SysPermissionInfo WHERE FROLEID=@FROLEID", param));
            }
            // All roles' permission rows go in one batch, and the role cache is cleared only after
            // they are gone.
            DBUtils.ExecuteBatch(this.Context, lstSql);
            ClearRoleCache(lstRoles);

            // The list is reused for the post-role batch.
            lstSql.Clear();
            foreach (DynamicObject dynamicObject in e.DataEntitys)
            {
                // Runs its own delete right away instead of queuing SQL in lstSql.
                DeleteRolePermiss(dynamicObject);

                param = new SqlParam("@FROLEID", KDDbType.String, dynamicObject["Id"]);

                //岗位角色表
                lstSql.Add(new SqlObject(
                    " DELETE FROM  T_BOS_POSTROLEMAPENTITY WHERE FROLEID=@FROLEID", param));
            }

            DBUtils.ExecuteBatch(this.Context, lstSql);

            // The base call comes after both batches.
            base.BeginOperationTransaction(e);
        }

        /// <summary>
        /// 清除角色缓存
        /// </summary>
        /// <param name="lstRoles"></param>
        private void ClearRoleCache(List<string> lstRoles)
        {
            IPermissionService service = ServiceHelper.GetService<IPermissionService>();
            service.ClearRoleCache(this.Context, lstRoles);
        }


        /// <summary>
        /// 删除对应角色系统自动创建的角色许可组的映射关系
        /// </summary>
        /// <param name="dynamicObject"></param>
        private void DeleteRolePermiss(DynamicObject dynamicObject)
        {
            // Errors are logged at Info level only and do not stop the role deletion.
            try
            {
                string roleId = dynamicObject["Id"].ToString();
                string roleName = ObjectUtils.GetString(dynamicObject["FName"]);

                // 检查岗位角色集成参数是否自动设置许可分组
                var integrationConfig = ServiceFactory.GetService<IStaffPostAboutService>(this.Context)
                    .GetPostRoleIntegrationConfig(this.Context);

                // With auto-set group off, the permission group mappings are left untouched.
                if (integrationConfig.IsAutoSetGroup)
                {
                    // 加载该角色的角色许可映射关系
                    DynamicObject[] relationobjlist = ServiceFactory.GetViewService(this.Context)
                        .Load(base.Context, "BOS_ROLEPERMISSIONINTEGRATION", null,
                              OQLFilter.CreateHeadEntityFilter($"FROLEID='{roleId.Replace("'", "''")}'  "));
                    List<object> pkIds = new List<object>();
                    // With no mappings, pkIds stays empty, and Delete and the log still run.
                    if (relationobjlist != null && relationobjlist.Count() > 0)
                    {
                        foreach (var rel in relationobjlist)
                        {
                            string pkId = ObjectUtils.GetString(rel["Id"]);
                            pkIds.Add(pkId);
                        }
                    }

                    var metaData = ServiceHelper.GetService<IMetaDataService>();
                    FormMetadata meta = (FormMetadata)metaData.Load(base.Context, "BOS_ROLEPERMISSIONINTEGRATION", true);

                    // 进行删除多余的角色和权限映射关系数据
                    IDeleteService deleteService = ServiceHelper.GetService<IDeleteService>();
                    deleteService.Delete(base.Context, meta.BusinessInfo, pkIds.ToArray());

                    // Logged only after Delete returns. If Delete throws, the catch skips the log.
                    PostRoleMapHelper.SaveUpdateLog(Context,
                        ResManager.LoadKDString("删除角色许可映射关系", "00215142030035715", SubSystemType.BOS),
                        string.Format(ResManager.LoadKDString("角色ID:{0}", "00215142030035695", SubSystemType.BOS), roleId),
                        ResManager.LoadKDString("成功", "00215142030035700", SubSystemType.BOS),
                        string.Format(ResManager.LoadKDString("删除角色【{0}】的角色许可映射关系成功", "00215142030035812", SubSystemType.BOS), roleName));
                }
            }
            catch (Exception ex)
            {
                LoggerWithContext.Info(this.Context, "BOS DeleteRolePermiss Error:", ex.Message);
            }
        }
    }
}
