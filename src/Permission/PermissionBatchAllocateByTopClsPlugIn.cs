/*
 * Batch-allocates permissions by top class. The constructor fills the base class's entity and
 * column keys. Each mode's save override runs the base role check and then calls
 * AllocatePermissionByObject. In the all-objects mode every flagged row of AllMainEntity is
 * expanded into its business objects, with one action each. In the group and item modes the
 * business objects come from the checked top classes, and the actions come from the base class's
 * group or item dictionaries. The filter strings built here select business objects whose
 * subsystem belongs to the chosen top classes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using static Kingdee.BOS.Core.Enums.BOSEnums;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.ServicePlugIn.Permission
{
    /// <summary>
    /// 权限批量分配服务插件
    /// </summary>
    [Description("权限批量分配插件"), HotUpdate]
    public class PermissionBatchAllocateByTopClsPlugIn : PermissionBatchAllocateBasePlugIn
    {
        #region 属性初始化
        /// <summary>
        /// 初始化各分配模式的实体标识与分录列名
        /// </summary>
        public PermissionBatchAllocateByTopClsPlugIn()
        {
            // These keys must match the entity and column keys on the form's data, because the
            // base helpers read every value through them.
            this.AllMainEntityKey = "AllMainEntity";
            this.GroupMainEntityKey = "GroupMainEntity";
            this.ItemMainEntryKey = "ItemMainEntity";
            this.GroupDetailEntryKey = "GroupDetailEntry";
            this.ItemDetailEntityKey = "ItemDetailEntity";
            this.GroupCols = new GroupDetailEntryCol()
            {
                GroupId = "GroupDetailGroupID",
                GroupYes = "GroupDetailYes",
                GroupNo = "GroupDetailNo",
                GroupForbid = "GroupDetailForbid"
            };
            this.ItemCols = new ItemDetailEntryCol()
            {
                ItemId = "ItemDetailItemID",
                ItemYes = "ItemDetailYes",
                ItemNo = "ItemDetailNo",
                ItemForbid = "ItemDetailForbid"
            };
        }
        #endregion

        #region 不同分配模式的权限批量保存
        /// <summary>
        /// （统一模式）分配权限后保存数据（子类实现这个方法）
        /// </summary>
        /// <param name="data"></param>
        protected override void SavePermissionDataByAll(DynamicObject data)
        {
            base.SavePermissionDataByAll(data);
            // All-objects mode passes only the roles and the per-object action map.
            this.PermissionInnerService.AllocatePermissionByObject(this.Context, this.GetRolesIds(data), this.GetObjectAllocateStatus(data));
        }
        /// <summary>
        /// （分组模式）分配权限后保存数据（子类实现这个方法）
        /// </summary>
        /// <param name="data"></param>
        protected override void SavePermissionDataByGroup(DynamicObject data)
        {
            base.SavePermissionDataByGroup(data);
            // Group mode passes the objects under the checked top classes together with the group
            // action map, and null for the item map.
            this.PermissionInnerService.AllocatePermissionByObject(this.Context, this.GetRolesIds(data), this.GetObjectIds(data), this.GetPermissionGroupIds(data), null, true);
        }
        /// <summary>
        /// （明细模式）分配权限后保存数据（子类实现这个方法）
        /// </summary>
        /// <param name="data"></param>
        protected override void SavePermissionDataByItems(DynamicObject data)
        {
            base.SavePermissionDataByItems(data);
            // Item mode swaps the maps: null for groups and the item action map, with objects
            // drawn from the checked item top classes.
            this.PermissionInnerService.AllocatePermissionByObject(this.Context, this.GetRolesIds(data), this.GetObjectIds(data), null, this.GetPermissionItemsIds(data), true);
        }

        /// <summary>
        /// 获取选中的要分配的权限对象标识集合
        /// </summary>
        /// <param name="data"></param>
        private List<BusinessObject> GetObjectIds(DynamicObject data)
        {
            List<BusinessObject> objList = new List<BusinessObject>();
            // Only the group and item modes build a filter; any other mode returns the empty list.
            switch (this.GetAllocateMode(data))
            {
                // 对象分组模式
                case Enu_PermissionAllocateMode.ByObjectGroup:
                    // 需要按照主实体的类型进行查询
                    objList = PermissionInnerService.GetAllPermissionControledBizObjects(this.Context, this.GetGroupObjectFilterString(data));
                    break;
                // 对象明细模式
                case Enu_PermissionAllocateMode.ByObjectItem:
                    objList = PermissionInnerService.GetAllPermissionControledBizObjects(this.Context, this.GetItemObjectFilterString(data));
                    break;
            }
            return objList;
        }
        /// <summary>
        /// 获取分组中所有分配权限的对象（子类可重写这个方法）
        /// </summary>
        protected virtual string GetGroupObjectFilterString(DynamicObject data)
        {
            // Each checked top class id is quoted with its single quotes doubled: ids A and O'B
            // give 'A','O''B' for the IN list.
            IEnumerable<string> allOption = from p in this.GetTopclassIds(data)
                                            select "'" + p.Replace("'", "''") + "'";

            // The filter selects business objects whose FSubsysId is a subsystem of one of the
            // listed top classes.
            string filterString = string.Format(" WHERE FSubsysId in(select FID from t_meta_subsystem where FTOPCLASSID in ({0}))", string.Join(",", allOption));
            return filterString;
        }
        /// <summary>
        /// 获取明细中所有分配权限的对象（子类可重写这个方法）
        /// </summary>
        protected virtual string GetItemObjectFilterString(DynamicObject data)
        {
            // Same filter as the group version, but built from the checked rows of the item main
            // entity; ItemMainCheck must hold a boolean, since the cast unboxes it.
            IEnumerable<string> allOption = from p in data[this.ItemMainEntryKey] as DynamicObjectCollection where (bool)p["ItemMainCheck"]
                                            select "'" + p["ItemMainTopCls"].ToString().Replace("'", "''") + "'";
            string filterString = string.Format(" WHERE FSubsysId in(select FID from t_meta_subsystem where FTOPCLASSID in ({0}))", string.Join(",", allOption));
            return filterString;
        }
        /// <summary>
        /// 获取选中的业务对象
        /// </summary>
        /// <param name="data"></param>
        private IEnumerable<string> GetTopclassIds(DynamicObject data)
        {
            // The query is deferred and only runs when GetGroupObjectFilterString joins it into
            // the filter.
            var topClassIds = from o in data[this.GroupMainEntityKey] as DynamicObjectCollection where (bool)o["GroupMainCheck"]
                              select o["GroupMainTopCls"].ToString();
            return topClassIds;
        }
        /// <summary>
        /// 获取选中的要所有模式的权限对象标识集合
        /// </summary>
        /// <param name="data"></param>
        private Dictionary<string, PermissionActionType> GetObjectAllocateStatus(DynamicObject data)
        {
            // Each row is tested Yes, then No, then Forbid, so the first set flag decides; a row
            // with none set adds nothing.
            DynamicObjectCollection datas = data[AllMainEntityKey] as DynamicObjectCollection;
            Dictionary<string, PermissionActionType> dict = new Dictionary<string, PermissionActionType>();
            foreach (DynamicObject obj in datas)
            {
                // 授权
                if (obj["AllYes"] != null && bool.Parse(obj["AllYes"].ToString()))
                {
                    // Every object of the row's top class gets the same action, and each flagged
                    // row triggers its own service query.
                    var objects = GetSelectedObjects(obj);
                    foreach (var item in objects)
                    {
                        // An object id returned for two flagged rows throws on the second
                        // Dictionary.Add.
                        dict.Add(item.Id, PermissionActionType.AllocateAccess);
                    }
                }
                // 分配
                else if (obj["AllNo"] != null && bool.Parse(obj["AllNo"].ToString()))
                {
                    var objects = GetSelectedObjects(obj);
                    foreach (var item in objects)
                    {
                        dict.Add(item.Id, PermissionActionType.ReallocateAccess);
                    }
                }
                // 禁止
                else if (obj["AllForbid"] != null && bool.Parse(obj["AllForbid"].ToString()))
                {
                    var objects = GetSelectedObjects(obj);
                    foreach (var item in objects)
                    {
                        dict.Add(item.Id, PermissionActionType.Forbidden);
                    }
                }
            }
            return dict;
        }
        /// <summary>
        /// Returns the business objects of the single top class in the row's AllTopClassID, with
        /// single quotes doubled; a subclass may override it to choose the objects differently.
        /// </summary>
        protected virtual List<BusinessObject> GetSelectedObjects(DynamicObject obj)
        {
            // 需要按照主实体的类型进行查询
            List<BusinessObject> objList = this.PermissionInnerService.GetAllPermissionControledBizObjects(this.Context,
                   string.Format(" WHERE FSubsysId in(select FID from t_meta_subsystem where FTOPCLASSID in ('{0}'))", obj["AllTopClassID"].ToString().Replace("'", "''")));
            return objList;
        }
        #endregion


    }
}
