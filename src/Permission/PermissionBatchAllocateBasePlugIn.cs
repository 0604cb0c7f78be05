/*
 * Base service plugin for batch permission allocation. After the operation transaction ends it
 * reads the first data entity, picks one of three allocation modes from FPerAllocateMode, and
 * calls the matching virtual save method. The protected key fields name the entities and entry
 * columns to read; they are left unset here and are filled by a subclass, as the top-class plugin
 * does in its constructor. The base save methods only check that the chosen roles still exist.
 * Subclasses override them to call the permission services, using the helpers here to turn entry
 * rows into role ids and per-id allocate, reallocate or forbid actions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Kingdee.BOS.App;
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
    [Description("权限批量分配插件(基类)")]
    public class PermissionBatchAllocateBasePlugIn : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// 权限分配方式：所有对象模式-实体表主实体标识
        /// </summary>
        protected string AllMainEntityKey;
        /// <summary>
        /// 权限分配方式：对象分组模式-实体表主实体标识
        /// </summary>
        protected string GroupMainEntityKey;
        /// <summary>
        /// 权限分配方式：对象明细模式-实体表主实体标识
        /// </summary>
        protected string ItemMainEntryKey;
        /// <summary>
        /// 权限分配方式：对象分组模式-明细分录标识
        /// </summary>
        protected string GroupDetailEntryKey;
        /// <summary>
        /// 权限分配方式：对象明细模式-明细分录标识
        /// </summary>
        protected string ItemDetailEntityKey;
        /// <summary>
        /// 权限分配方式：对象分组模式-明细分录列名
        /// </summary>
        protected GroupDetailEntryCol GroupCols;
        /// <summary>
        /// 权限分配方式：对象明细模式-明细分录列名
        /// </summary>
        protected ItemDetailEntryCol ItemCols;

        /// <summary>
        /// Backing field for PermissionService, resolved on first use and then reused for this
        /// plugin instance.
        /// </summary>
        private IPermissionService _service;
        /// <summary>
        /// 权限服务接口
        /// </summary>
        protected IPermissionService PermissionService
        {
            get
            {
                if (_service == null)
                {
                    _service = ServiceHelper.GetService<IPermissionService>();
                }
                return this._service;
            }
        }

        /// <summary>
        /// Backing field for PermissionInnerService, resolved on first use and then reused for this
        /// plugin instance.
        /// </summary>
        private IPermissionInnerService _innerservice;
        /// <summary>
        /// 内部权限服务接口
        /// </summary>
        protected IPermissionInnerService PermissionInnerService
        {
            get
            {
                if (_innerservice == null)
                {
                    _innerservice = ServiceHelper.GetService<IPermissionInnerService>();
                }
                return this._innerservice;
            }
        }
        /// <summary>
        /// 操作事务结束
        /// </summary>
        /// <param name="e"></param>
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            // The base handler runs first, then only the first entity of the operation is used for
            // allocation.
            base.EndOperationTransaction(e);
            this.SavePermissionData(e.DataEntitys[0]);
        }
        /// <summary>
        /// 保存操作后的数据
        /// </summary>
        /// <param name="data"></param>
        protected void SavePermissionData(DynamicObject data)
        {
            // A mode value outside the three handled ones falls to default and saves nothing.
            switch (this.GetAllocateMode(data))
            {
                case Enu_PermissionAllocateMode.ByAllObject:
                    this.SavePermissionDataByAll(data);
                    break;
                case Enu_PermissionAllocateMode.ByObjectGroup:
                    this.SavePermissionDataByGroup(data);
                    break;
                case Enu_PermissionAllocateMode.ByObjectItem:
                    this.SavePermissionDataByItems(data);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 检测所有的角色是否存在
        /// </summary>
        /// <returns></returns>
        public void CheckRoleIsDeletedOrNot(DynamicObject data)
        {
            // 在保存数据之前，核实角色是否存在。因为有可能角色已经被删除或者客户端没有刷新，还存在已经删除的角色
            IPermissionService service = ServiceHelper.GetService<IPermissionService>();
            // Role ids and names, in the user's locale, are built from the FRoles entry and sent
            // to GetRoleInfo to learn which roles are marked deleted.
            var roles = GetRolesInfo(data);
            var result = service.GetRoleInfo(this.Context, roles);

            string[] msg = result.Where(p => p.IsDeleted == true).Select(p => string.Format(ResManager.LoadKDString("名称为“{0}”的角色不存在或者被删除。", "002006030013630", SubSystemType.BOS), p.Name)).ToArray();
            // Every deleted role adds one localized line, and all lines are joined by newlines
            // into a single KDException; since the save methods run this check before allocating,
            // the throw stops the allocation.
            if (msg.Length > 0)
            {
                throw new KDException("角色不存在", string.Join(Environment.NewLine, msg));
            }
        }
        #region 不同分配模式的权限批量保存
        /// <summary>
        /// （明细模式）分配权限后保存数据（子类实现这个方法）
        /// </summary>
        /// <param name="data"></param>
        protected virtual void SavePermissionDataByItems(DynamicObject data)
        {
            // The base version only runs the role check; the subclass shown calls it before
            // allocating.
            CheckRoleIsDeletedOrNot(data);
        }
        /// <summary>
        /// （分组模式）分配权限后保存数据（子类实现这个方法）
        /// </summary>
        /// <param name="data"></param>
        protected virtual void SavePermissionDataByGroup(DynamicObject data)
        {
            CheckRoleIsDeletedOrNot(data);
        }
        /// <summary>
        /// （统一模式）分配权限后保存数据（子类实现这个方法）
        /// </summary>
        /// <param name="data"></param>
        protected virtual void SavePermissionDataByAll(DynamicObject data)
        {
            CheckRoleIsDeletedOrNot(data);
        }
        #endregion

        #region 对权限数据的取值

        /// <summary>
        /// 取分组的列与相应分配的状态
        /// </summary>
        /// <param name="data"></param>
        protected Dictionary<string, PermissionActionType> GetPermissionGroupIds(DynamicObject data)
        {
            // Reads the group detail entry named by GroupDetailEntryKey, using the column names
            // held in GroupCols.
            DynamicObjectCollection datas = data[this.GroupDetailEntryKey] as DynamicObjectCollection;
            Dictionary<string, PermissionActionType> dict = new Dictionary<string, PermissionActionType>();
            foreach (DynamicObject obj in datas)
            {
                // Flags are tested in order Yes, No, Forbid, so a row with several set takes the
                // first, and a row with none is left out; bool.Parse needs text such as True or
                // False. Example: GroupYes false and GroupForbid true maps the row's group id to
                // Forbidden.
                if (obj[this.GroupCols.GroupYes] != null && bool.Parse(obj[this.GroupCols.GroupYes].ToString()))
                {
                    // A group id repeated across flagged rows throws, since Dictionary.Add rejects
                    // duplicate keys.
                    dict.Add(obj[this.GroupCols.GroupId].ToString(), PermissionActionType.AllocateAccess);
                }
                else if (obj[this.GroupCols.GroupNo] != null && bool.Parse(obj[this.GroupCols.GroupNo].ToString()))
                {
                    dict.Add(obj[this.GroupCols.GroupId].ToString(), PermissionActionType.ReallocateAccess);
                }
                else if (obj[this.GroupCols.GroupForbid] != null && bool.Parse(obj[this.GroupCols.GroupForbid].ToString()))
                {
                    dict.Add(obj[this.GroupCols.GroupId].ToString(), PermissionActionType.Forbidden);
                }
            }
            return dict;
        }
        /// <summary>
        ///  取明细的列与相应分配的状态
        /// </summary>
        /// <param name="data"></param>       
        protected Dictionary<string, PermissionActionType> GetPermissionItemsIds(DynamicObject data)
        {
            DynamicObjectCollection datas = data[this.ItemDetailEntityKey] as DynamicObjectCollection;
            Dictionary<string, PermissionActionType> dict = new Dictionary<string, PermissionActionType>();
            string itemId;
            foreach (DynamicObject obj in datas)
            {
                // The item id is read before any flag is tested, so every row needs a non-null
                // item id.
                itemId = obj[this.ItemCols.ItemId].ToString();
                if (obj[this.ItemCols.ItemYes] != null && bool.Parse(obj[this.ItemCols.ItemYes].ToString()))
                {
                    // Unlike the group version, a repeated item id keeps the action of its first
                    // flagged row, and later rows with that id are ignored.
                    if (!dict.ContainsKey(itemId))
                    {
                        dict.Add(itemId, PermissionActionType.AllocateAccess);
                    }
                }
                else if (obj[this.ItemCols.ItemNo] != null && bool.Parse(obj[this.ItemCols.ItemNo].ToString()))
                {
                    if (!dict.ContainsKey(itemId))
                    {
                        dict.Add(itemId, PermissionActionType.ReallocateAccess);
                    }
                }
                else if (obj[this.ItemCols.ItemForbid] != null && bool.Parse(obj[this.ItemCols.ItemForbid].ToString()))
                {
                    if (!dict.ContainsKey(itemId))
                    {
                        dict.Add(itemId, PermissionActionType.Forbidden);
                    }
                }
            }
            return dict;
        }
        /// <summary>
        /// 获取权限分配的方式
        /// </summary>
        /// <param name="data"></param>
        protected Enu_PermissionAllocateMode GetAllocateMode(DynamicObject data)
        {
            // The stored mode is parsed as an integer and cast straight to the enum, so text that
            // is not an integer throws FormatException.
            return (Enu_PermissionAllocateMode)int.Parse(data["FPerAllocateMode"].ToString());
        }
        /// <summary>
        /// 获取角色集合
        /// </summary>
        /// <param name="data"></param>
        protected long[] GetRolesIds(DynamicObject data)
        {
            
            // One id per FRoles entry row, parsed from FRoles_Id, in entry order.
            return (from o in data["FRoles"] as DynamicObjectCollection
                    select long.Parse(o["FRoles_Id"].ToString())).ToArray();
        }

        protected Role[] GetRolesInfo(DynamicObject data)
        {
            // The name is read from the referenced role's FName localized value for the current
            // user's LCID.
            return (from o in data["FRoles"] as DynamicObjectCollection
                    select new Role { Id = long.Parse(o["FRoles_Id"].ToString()), Name = ((LocaleValue)((DynamicObject)o["FRoles"])["FName"])[this.Context.UserLocale.LCID] }).ToArray();

        }
        #endregion
    }
}
