/*
 * Before a bill save, checks that entities exist, then merges the org entries of the first entity
 * into the SEC_DistributeOrg4Role record of each of its roles. Existing records are loaded by role
 * id. A role without a record gets a new one, and each org is added only if that record lacks it.
 * The whole list is then saved in one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.ServicePlugIn.RoleManage
{
    public class BatchDistributeOrgServicePlugIn : AbstractBillServicePlugIn
    {
        public override void BeforeSave(BeforeSaveEventArgs e)
        {
            // A null or empty array throws, and no distribution records are loaded or saved.
            if (DynamicObjects == null || DynamicObjects.Length == 0)
            {
                throw new ArgumentNullException(ResManager.LoadKDString("对象为空", "002006030002503", SubSystemType.SYS, new object[0]));
            }
            SaveDistributOrg();
        }

        /// <summary>
        /// 保存角色分配的组织
        /// </summary>
        private void SaveDistributOrg()
        {
            //单据角色分录
            var roleEntity = this.BusinessInfo.GetEntity("FEntityRole");
            // Only the first entity's role and org entries are read, even when several entities
            // are being saved.
            var roleCol = (DynamicObjectCollection)roleEntity.DynamicProperty.GetValue(DynamicObjects[0]);
            string[] roleIds = roleCol.Select(t => t["FRoleID_Id"].ToString()).ToArray();
            var orgEntity = this.BusinessInfo.GetEntity("FEntityOrg");
            var orgCol = (DynamicObjectCollection)orgEntity.DynamicProperty.GetValue(DynamicObjects[0]);

            ISaveService saveService = ServiceFactory.GetSaveService(Context);
            IViewService viewService = ServiceFactory.GetViewService(Context);

            var orgProps = new List<SelectorItemInfo>();
            orgProps.Add(new SelectorItemInfo("FId"));
            orgProps.Add(new SelectorItemInfo("FName"));
            orgProps.Add(new SelectorItemInfo("FRoleID"));
            orgProps.Add(new SelectorItemInfo("FOrgID"));
            OQLFilter filter = new OQLFilter();
            OQLFilterHeadEntityItem filterRoleId = new OQLFilterHeadEntityItem();
            // Joins the role ids into an IN list. For example, roles 10 and 12 give " FROLEID IN
            // (10,12)".
            filterRoleId.FilterString = string.Format(" FROLEID IN ({0})", string.Join(",", roleIds));
            filter.Add(filterRoleId);
            var meta = ServiceFactory.GetMetaDataService(Context);
            BusinessInfo distributeInfo = ((FormMetadata)meta.Load(Context, "SEC_DistributeOrg4Role", true)).BusinessInfo;
            var distributeOrgRole = viewService.Load(Context, distributeInfo, orgProps, filter).ToList();

            //数据验证
            foreach (var role in roleCol)
            {
                //找到此对象的数据
                var ds = distributeOrgRole.FirstOrDefault(t => Convert.ToInt64(t["FRoleID_Id"]) == Convert.ToInt64(role["FRoleID_Id"]));

                foreach (var org in orgCol)
                {
                    // A record is created only when the role has at least one org entry. It is
                    // added to the list so that it gets saved and is reused for the role's later
                    // orgs.
                    if (ds == null)
                    {
                        ds = new DynamicObject(distributeInfo.GetDynamicObjectType());
                        var FRoleIDProperty = this.BusinessInfo.GetField("FRoleID").DynamicProperty;
                        FRoleIDProperty.SetValue(ds, role["FRoleID"]);
                        distributeOrgRole.Add(ds);
                    }
                    var entity = this.BusinessInfo.GetEntity("FEntityOrg");
                    var Orgs = (DynamicObjectCollection)orgEntity.DynamicProperty.GetValue(ds);
                    // Skips an org that the record already holds, so a repeated save adds no
                    // duplicate org rows.
                    if (Orgs.FirstOrDefault(t => Convert.ToInt64(t["FOrgID_Id"]) == Convert.ToInt64(org["FOrgID_Id"])) == null)//避免重复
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

    }
}
