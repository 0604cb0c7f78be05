/*
 * Keeps the user-organization-role distribution records (the SEC_DistributeRole form) in step with
 * a role's user list when the role is saved. Before the transaction, each saved role is marked as
 * new or existing, and any user dropped from its RoleUser rows loses this role's entries, which
 * are saved at once. After the transaction, existing roles have their role cache cleared, and each
 * user still on a role gains an entry for it, under a new or existing organization row. Shared
 * state carries data across these phases: dctNewRole and deletedUsers go from the first phase to
 * the second, and lngRoleId and lngBelongOrg are set per role before the Add helpers run.
 * GetDistributeRoleBusinessInfo must run before the Create*DynamicProperty methods, because they
 * read the metadata it caches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Text;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using Args = Kingdee.BOS.Core.DynamicForm.PlugIn.Args;

namespace Kingdee.BOS.App.ServicePlugIn.RoleManage
{
	/// <summary>
	/// <para>描述: 重写保存事件</para>
	/// <para>日期：2013年12月23日</para>
	/// </summary>
	[Description("角色-保存事件")]
	public class Save : Kingdee.BOS.Core.DynamicForm.PlugIn.AbstractOperationServicePlugIn//绑定单据标识
	{
		#region fileds
		/// <summary>
		/// 删除的用户
		/// </summary>
		private List<long> deletedUsers = new List<long>();

		/// <summary>
		/// 创建的角色
		/// </summary>
		Dictionary<object, bool> dctNewRole = new Dictionary<object, bool>();
		#endregion

		#region [override(AbstractOperationServicePlugIn)]
		/// <summary>
		/// 开启事务
		/// </summary>
		/// <param name="e">参数</param>
		public override void BeginOperationTransaction(Args.BeginOperationTransactionArgs e)
		{
			base.BeginOperationTransaction(e);
			foreach (DynamicObject dataEntityObject in e.DataEntitys)
			{
                // A role not loaded from the database is new; ClearRoleCache uses this flag to
                // skip roles that have no cache yet.
                dctNewRole[dataEntityObject] = !dataEntityObject.DataEntityState.FromDatabase;
				var viewService = ServiceHelper.GetService<IViewService>();
				var option = OperateOption.Create();
				OperateOptionUtils.SetThrowExceptionWhenNotFind(option, false);
				// With not-found exceptions turned off, a role with no stored copy comes back as
				// null instead of throwing.
				var dynamicObject = viewService.LoadSingle(Context, dataEntityObject["Id"], this.BusinessInfo.GetDynamicObjectType(), option);
				// Nothing is stored to compare against, so no user can have been removed.
				if (dynamicObject == null)
				{
					continue;
				}
				DynamicObjectCollection oldRoles = dynamicObject["RoleUser"] as DynamicObjectCollection;
				DynamicObjectCollection newRoles = dataEntityObject["RoleUser"] as DynamicObjectCollection;
				List<DynamicObject> deleteUserRole = new List<DynamicObject>();
				// The user ids on the role as it is being saved; stored users missing from this
				// list were removed.
				List<long> newUsers = newRoles.Select(p => Convert.ToInt64(p["UserId_Id"])).ToList();
				foreach (var oldRole in oldRoles)
				{
					long userId = Convert.ToInt64(oldRole["UserId_Id"]);
					if (!newUsers.Contains(userId))
					{
						// Kept on the instance so their user caches are cleared after the
						// transaction, in SaveUserOrgRoleRelation.
						deletedUsers.Add(userId);
						deleteUserRole.Add(oldRole);
					}
                }
				if (!ListUtils.IsEmpty(deleteUserRole))
				{
					// Loads the records of all previous users, not only the removed ones; the
					// Exists check below limits removal to removed users.
					DynamicObject[] userOrgRoleInfo = GetUserOrgRoleInfo(oldRoles);
					foreach (var userorgRole in userOrgRoleInfo)
					{
						DynamicObjectCollection userorgs = (DynamicObjectCollection)userorgRole["Userorg"];
						foreach (DynamicObject userorg in userorgs)
						{
							DynamicObjectCollection entityRoles = (DynamicObjectCollection)userorg["EntityRole"];
							if (!ListUtils.IsEmpty(entityRoles))
							{
								// Walking backwards lets RemoveAt drop a row without shifting the
								// rows not yet visited.
								for (int i = entityRoles.Count - 1; i >= 0; i--)
								{
									// Removes a role row only if it points at this role and the
									// record's Id, which is the user id, belongs to a removed
									// user.
									if (Convert.ToInt64(entityRoles[i]["FRoleID_Id"]) == Convert.ToInt64(dataEntityObject["Id"]) && deleteUserRole.Exists(p => Convert.ToInt64(p["UserId_Id"]) == long.Parse((ObjectUtils.GetString(userorgRole["Id"])))))
									{
										entityRoles.RemoveAt(i);
									}
								}
							}
						}
					}
					if (!ListUtils.IsEmpty(userOrgRoleInfo))
					{
						var service = ServiceHelper.GetService<ISaveService>();
						service.Save(Context, userOrgRoleInfo);
					}
				}
			}
		}

		/// <summary>
		/// 执行事务后事件
		/// </summary>
		/// <param name="e">参数</param>
		public override void AfterExecuteOperationTransaction(Args.AfterExecuteOperationTransaction e)
		{
			// Role caches are cleared first, then user records and user caches are updated.
			ClearRoleCache(e);
			SaveUserOrgRoleRelation(e.DataEntitys);
			base.AfterExecuteOperationTransaction(e);
		}

        /// <summary>
        /// 清空角色缓存
        /// </summary>
        /// <param name="e">参数</param>
        private void ClearRoleCache(Args.AfterExecuteOperationTransaction e)
        {
            var service = ServiceHelper.GetService<IPermissionService>();
            foreach (var dataEntityObject in e.DataEntitys)
            {
                // Looks up the entity under the key written in BeginOperationTransaction, so both
                // phases must see the same entity objects.
                if (!dctNewRole[dataEntityObject])
                {
                    service.ClearRoleCache(Context, new List<string>() { dataEntityObject["Id"].ToString() });
                }
            }
        }
		#endregion

		/// <summary>
		/// 保存用户-组织-角色关系信息
		/// </summary>
		/// <param name="dataEntitys">数据实体</param>
		private void SaveUserOrgRoleRelation(DynamicObject[] dataEntitys)
		{
			//用户标识和实体对象映射
			Dictionary<long, DynamicObject> dctUser = new Dictionary<long, DynamicObject>();
			// Loads and caches the distribution metadata; the next two calls read it.
			DynamicObjectType dynamicObjectType = this.GetDistributeRoleBusinessInfo();
			CreateRoleDynamicProperty();
			CreateOrgDynamicProperty();
			foreach (var dataEntity in dataEntitys)
			{
				// These fields are read by AddUserOrgAndRole and AddOrgRole, so they must be set
				// before those helpers run for this role.
				lngRoleId = Convert.ToInt64(dataEntity["Id"]);
				lngBelongOrg = Convert.ToInt64(dataEntity["BelongOrg_Id"]);
				RoleAttribute roleAttribute = (RoleAttribute)int.Parse((dataEntity["Attribute"]).ToString());
				DynamicObjectCollection saveUserCollection = new DynamicObjectCollection(dynamicObjectType, null);
				DynamicObjectCollection userCollections = (DynamicObjectCollection)dataEntity["RoleUser"];
				// Only users that already have a distribution record are returned; the others are
				// created below.
				DynamicObject[] userOrgRoleInfo = this.GetUserOrgRoleInfo(userCollections);
				

				dctUser.Clear();
				foreach (DynamicObject o in userOrgRoleInfo)
				{
					dctUser[Convert.ToInt64(o["Id"])] = o;
				}
				foreach (DynamicObject dataEntityObject in userCollections)
				{
					DynamicObject userObject;
					//如果在数据库中不存在则需要创建
					if (!dctUser.TryGetValue(Convert.ToInt64(dataEntityObject["UserId_Id"]), out userObject))
					{
						DynamicObject newUserObject = new DynamicObject(this.GetDistributeRoleBusinessInfo());
						newUserObject["Id"] = dataEntityObject["UserId_Id"];
						if (roleAttribute != RoleAttribute.分部管理员)
						{
							this.AddUserOrgAndRole(dataEntity, newUserObject);
							saveUserCollection.Add(newUserObject);
						}
					}
					else
					{
						DynamicObjectCollection userorgCollection = (DynamicObjectCollection)userObject["Userorg"];
						// Flattens the role rows of every organization the user has and keeps
						// those for this role; if any exist, the user already holds it and nothing
						// is saved for them.
						var v = userorgCollection.SelectMany(p => (DynamicObjectCollection)p["EntityRole"], (p, p1) => new { p, p1 }).
							Where(a => this.roleIdDynamicProperty.GetValue<long>(a.p1) == lngRoleId).Select(a => a.p1);
						if (ListUtils.IsEmpty(v))
						{
							// A branch administrator role is added to every organization the user
							// already has; other roles are added only under the role's own
							// organization.
							if (roleAttribute == RoleAttribute.分部管理员)
							{
								foreach (var userorgRoleInfo in userorgCollection)
								{
									this.AddOrgRole(dataEntity, userorgRoleInfo);
								}
							}
							else
							{
								//如果已经存在于用户-组织关系中,则只需要在该组织中添加该角色
								var orgRoles = userorgCollection.Where(p => this.orgIdDynamicProperty.GetValue<long>(p) == lngBelongOrg);
								// With no row for the role's organization, a new organization row
								// holding the role is appended.
								if (ListUtils.IsEmpty(orgRoles))
								{
									this.AddUserOrgAndRole(dataEntity, userObject);
								}
								else
								{
									this.AddOrgRole(dataEntity, orgRoles.FirstOrDefault());
								}
							}
							// Existing records that changed are saved together with the new ones.
							saveUserCollection.Add(userObject);
						}
					}
				}
				//添加、修改需要保存的数据
				if (!ListUtils.IsEmpty(saveUserCollection))
				{
					var service = ServiceHelper.GetService<ISaveService>();
					service.Save(Context, saveUserCollection.ToArray());
				}
				//清空用户缓存
				this.ClearCache(dctUser.Keys.Select(p => p.ToString()).ToArray());
			}
			// Users removed in BeginOperationTransaction, gathered over all saved roles.
			this.ClearCache(deletedUsers.Select(o=>o.ToString()).ToArray());
		}

		/// <summary>
		/// 清空缓存
		/// </summary>
		/// <param name="keys">缓存标识列表</param>
		private void ClearCache(IEnumerable<string> keys)
		{
			// With no keys, the permission service is not called.
			if (ListUtils.IsEmpty(keys))
			{
				return;
			}
			var service = ServiceHelper.GetService<IPermissionService>();
			service.ClearUserCache(Context, keys);
		}

		#region 属性
		private BusinessInfo distributeRoleBusinessInfo;//角色表单元数据
		private DynamicObjectType dynamicObjectTypeEntityOrg;//权限分配(组织)
		private DynamicObjectType dynamicObjectTypeEntityRole;//权限分配(角色)
		/// <summary>
		/// Object type built from the distribution metadata; GetDistributeRoleBusinessInfo returns
		/// it.
		/// </summary>
		private DynamicObjectType distributeRoleDynamicObjectType;
		private DynamicProperty roleIdDynamicProperty;//角色分录动态数据属性
		private DynamicProperty orgIdDynamicProperty;//组织分录动态属性
		/// <summary>
		/// Id of the role being processed, set for each role in SaveUserOrgRoleRelation.
		/// </summary>
		private long lngRoleId;
		/// <summary>
		/// Organization that owns the current role; new organization rows are created with this id.
		/// </summary>
		private long lngBelongOrg;
		#endregion

		#region 方法

		/// <summary>
		/// 初始化DynamicProperty以及DynamicObjectType
		/// </summary>
		private void CreateOrgDynamicProperty()
		{
			// Handle that reads and writes the organization id on organization rows.
			orgIdDynamicProperty = ((BaseDataField)distributeRoleBusinessInfo.GetField("FOrgID")).RefIDDynamicProperty;
		}

		/// <summary>
		/// 初始化DynamicProperty以及DynamicObjectType
		/// </summary>
		private void CreateRoleDynamicProperty()
		{
			// Handle that reads and writes the role id on role rows.
			roleIdDynamicProperty = ((BaseDataField)distributeRoleBusinessInfo.GetField("FRoleID")).RefIDDynamicProperty;
		}

		/// <summary>
		/// 添加用户-组织-角色
		/// </summary>
		/// <param name="data">角色</param>
		/// <param name="dynamicObject">用户</param>
		private void AddUserOrgAndRole(DynamicObject data, DynamicObject dynamicObject)
		{
			// Always appends a new organization row; callers only reach this when no row for
			// lngBelongOrg exists or the record is new.
			DynamicObjectCollection userorgCollection = (DynamicObjectCollection)dynamicObject["Userorg"];
			// The entry type is resolved once and reused for later users and roles.
			if (dynamicObjectTypeEntityOrg == null)
			{
				dynamicObjectTypeEntityOrg = ((Entity)distributeRoleBusinessInfo.GetEntryEntity("FEntityOrg")).DynamicObjectType;
			}
			DynamicObject newOrgObjcet = new DynamicObject(dynamicObjectTypeEntityOrg);
			orgIdDynamicProperty.SetValue(newOrgObjcet, lngBelongOrg);
			userorgCollection.Add(newOrgObjcet);
			DynamicObjectCollection entityRoleCollection = (DynamicObjectCollection)newOrgObjcet["EntityRole"];
			if (dynamicObjectTypeEntityRole == null)
			{
				dynamicObjectTypeEntityRole = ((Entity)distributeRoleBusinessInfo.GetEntryEntity("FEntityRole")).DynamicObjectType;
			}
			DynamicObject newRoleObject = new DynamicObject(dynamicObjectTypeEntityRole);
			roleIdDynamicProperty.SetValue(newRoleObject, lngRoleId);
			entityRoleCollection.Add(newRoleObject);
		}

		/// <summary>
		/// 添加组织-角色
		/// </summary>
		/// <param name="data">数据实体</param>
		/// <param name="userorg">用户-组织实体</param>
		private void AddOrgRole(DynamicObject data, DynamicObject userorg)
		{
			DynamicObjectCollection entityRoleCollection = (DynamicObjectCollection)userorg["EntityRole"];
			// Adds the role only if the organization has no row for it yet, so a user never gets
			// the same role twice there.
			var v = entityRoleCollection.Where(p => this.roleIdDynamicProperty.GetValue<long>(p) == lngRoleId);
			if (ListUtils.IsEmpty(v))
			{
				DynamicObject objcet = new DynamicObject(((Entity)distributeRoleBusinessInfo.GetEntryEntity("FEntityRole")).DynamicObjectType);
				this.roleIdDynamicProperty.SetValue(objcet, lngRoleId);
				entityRoleCollection.Add(objcet);
			}
		}

		/// <summary>
		/// 获取用户-组织-角色
		/// </summary>
		/// <param name="userCollections">已选用户</param>
		/// <returns></returns>
		private DynamicObject[] GetUserOrgRoleInfo(IEnumerable<DynamicObject> userCollections)
		{
			var viewService = ServiceHelper.GetService<IViewService>();
			// User ids are used as the record keys, since a distribution record's Id is its user's
			// id.
			object[] ids = userCollections.Select(p => p["UserId_Id"]).ToArray();
			return viewService.Load(Context, ids, this.GetDistributeRoleBusinessInfo());
		}
       
		/// <summary>
		/// 根据实体名称获取表
		/// </summary>
		/// <returns></returns>
		private DynamicObjectType GetDistributeRoleBusinessInfo()
		{
			// The form metadata is loaded once per plug-in instance; later calls return the cached
			// type.
			if (distributeRoleBusinessInfo == null)
			{
				var metaDataService = ServiceHelper.GetService<IMetaDataService>();
				FormMetadata form = metaDataService.Load(this.Context, "SEC_DistributeRole", true) as FormMetadata;
				distributeRoleBusinessInfo = form.BusinessInfo;
				distributeRoleDynamicObjectType = form.BusinessInfo.GetDynamicObjectType();
			}
			return distributeRoleDynamicObjectType;
		}
		#endregion
	}
}
