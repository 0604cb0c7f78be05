/*
 * Save-operation service plug-in for user records that adjusts the entities before the
 * transaction, writes organization and role links inside it, and queues user registration after
 * it. BeginOperationTransaction fills in default passwords, mailbox fields and registration state,
 * and syncs dynamic password card bindings; it also records in dctNewUser which entity Ids were
 * new. EndOperationTransaction reads that dictionary through ClearUserCache, so the begin step
 * must already have seen the same entities. It also batches the org and role SQL from SynchOrgData
 * and SynchRoleData, and collects into userIds the users whose registration data differs from the
 * product model. AfterExecuteOperationTransaction hands that list to AutoRegUser on a background
 * worker.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Log;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Objects.UserManager;
using Kingdee.BOS.BusinessEntity.UserManager;
using Kingdee.BOS.ProductModel;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.App.ServicePlugIn.UserManage
{
    /// <summary>
    /// 用户管理-保存
    /// </summary>
    public class UserManageSavePlugIn : AbstractOperationServicePlugIn
    {

        /// <summary>
        /// 反写用户主键
        /// </summary>
        private List<long> userIds = new List<long>();

        /// <summary>
        /// 快速增加用户时新增
        /// </summary>
        private Dictionary<Object, bool> dctNewUser = new Dictionary<object, bool>();

        /// <summary>
        /// 获取IDE库中预设的默认密码
        /// </summary>
        private string PasswordDefaultPwdFromBosIDE
        {
            get
            {
                // Read by key from the encrypted configuration; BeginOperationTransaction treats a
                // new user's password equal to this value the same as an empty one.
                return Kingdee.BOS.Configuation.EncryptConfiguration.EncryptConfigurationUtils.GetValue("BAS_WEBAPI_AUTH_USDEFAULT_MPD");
            }
        }

        /// <summary>
        /// 操作事务启动前
        /// </summary>
        /// <param name="e"></param>
        public override void BeginOperationTransaction(BeginOperationTransactionArgs e)
        {
            IPasswordPolicyService pwdsvc = ServiceHelper.GetService<IPasswordPolicyService>();
            // Fetched once before the loop and reused for every new user that needs a default
            // password.
            string strPolicyDefaultPwd = pwdsvc.GetPolicyDefaultPwd(this.Context);//获取密码策略指定的默认密码
            ISystemParameterService systemService = ServiceHelper.GetService<ISystemParameterService>();
            // Only its Email member is read below; a null Email is what clears the mailbox account
            // of new users.
            EnterpriseMB enterpriseMBPara = systemService.GetEnterpriseMBPara(this.Context);//获取企业邮箱设置的后缀
            foreach (DynamicObject item in e.DataEntitys)
            {
                // ClearUserCache later looks this entry up by the same Id, so every entity saved
                // must pass through this loop first; true marks a record not yet in the database.
                this.dctNewUser[item["Id"]] = !item.DataEntityState.FromDatabase;
                if (!item.DataEntityState.FromDatabase)
                {//新增时
                    // A null password becomes an empty string so the check below can treat null,
                    // empty and the configured preset alike.
                    string strPasswordTemp = item["FPassword"] == null ? "" : item["FPassword"].ToString();
                    // For example, if the preset matches what was entered, or nothing was entered,
                    // the user gets the password policy's default instead.
                    if (ObjectUtils.IsNullOrEmpty(strPasswordTemp) || strPasswordTemp == this.PasswordDefaultPwdFromBosIDE)
                    {
                        item["FPassword"] = strPolicyDefaultPwd;
                    }
                    //新增，邮箱为空后缀也设为空，不做负值处理MBAccont
                    if (enterpriseMBPara.Email == null)
                    {
                        // New users get an empty mailbox account whenever the enterprise mail
                        // setting has no email.
                        item["MBACCONT"] = "";
                    }
                }
                else
                {
                    //如果后缀改变，将重新注册状态改为FalseMBAccont
                    var orgMBAccont = DBUtils.ExecuteScalar(this.Context, "select FMBACCONT FROM T_SEC_USER WHERE FUSERID=@FUSERID",
                        new List<SqlParam> { new SqlParam("@FUSERID", KDDbType.Int64, item["Id"]) });//原有后缀 FMBACCONT
                    // Registration state is reset only when a stored suffix exists and differs
                    // from the current MBAccont; an empty stored value never resets it.
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(orgMBAccont) && !orgMBAccont.ToString().Equals(item["MBAccont"].ToString()))
                        item["RegState"] = false;
                }
            }
            // Runs before the base call, so the card binding updates happen inside the operation
            // transaction together with the save.
            this.SyncDynamicPasswordBindingStatus(e);
            base.BeginOperationTransaction(e);
        }
        /// <summary>
        /// 操作事务执行之后
        /// </summary>
        /// <param name="e"></param>
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            if (e.DataEntitys == null || e.DataEntitys.Length == 0)
            {
                // An empty save is rejected with a localized message rather than silently doing
                // nothing.
                throw new ArgumentNullException(ResManager.LoadKDString("对象为空", "002006030002503", SubSystemType.BOS));
            }
            // Org and role rows are written before the caches of existing users are cleared, so
            // cached permissions are rebuilt from the new links.
            this.SaveOrg(e);
            this.ClearUserCache(e);

            IDataCenterService service = ServiceHelper.GetService<IDataCenterService>();
            KDProduct productModel = service.GetProductModel(this.Context);
            // When no product model is returned, no ids are collected and the queued AutoRegUser
            // receives an empty list.
            if (productModel != null)
            {
                foreach (DynamicObject item in e.DataEntitys)
                {
                    long id = Convert.ToInt64(item["Id"]);
                    string phone = ObjectUtils.GetString(item["Phone"]);
                    string appGroup = ObjectUtils.GetString(item["FAppGroup"]);//应用组
                    string account = ObjectUtils.GetString(item["UserAccount"]);
                    string email = ObjectUtils.GetString(item["Email"]);
                    string name = ObjectUtils.GetString(item["Name"]);
                    // A null passport id is compared as empty, and surrounding spaces are trimmed
                    // so they don't count as a change.
                    string kdPassportId = item["FKdPassportId"] == null ? string.Empty : item["FKdPassportId"].ToString().Trim();
                    // The registered user is matched by display Name, not by account; no match
                    // means the user is queued for registration.
                    LoggedOnUserInfo user = productModel.RegUsers.FirstOrDefault(u => { return u.UserName == name; });
                    // A stored Phone containing "@" holds an email, so it is compared with Email
                    // on the next lines instead of with Phone. For example, stored "a@b" with
                    // email "c@d" sets emailChange but never phoneChange.
                    bool phoneChange = user != null && !user.Phone.Contains("@") && user.Phone != phone;
                    bool kdPassportIdChange = user != null && user.KDPassportId != kdPassportId;
                    bool emailChange = user != null && user.Phone.Contains("@") && user.Phone != email;
                    bool appGroupChange = false;
                    //应用组是否发送变化
                    if (user != null)
                    {
                        // Groups are compared as sets: "A,B,B" and "B,A" both give two distinct
                        // entries, all contained in each other, so no change is detected.
                        List<string> langUserAppGroup = user.ApplicationGroup.Split(',').Distinct().ToList();
                        List<string> newAppGroup = appGroup.Split(',').Distinct().ToList();
                        // Different distinct counts mean a change right away; equal counts need
                        // every stored group to appear in the new list.
                        if (langUserAppGroup.Count() == newAppGroup.Count())
                        {
                            foreach (var userAppGroup in langUserAppGroup)
                            {
                                if (!newAppGroup.Contains(userAppGroup))
                                {
                                    appGroupChange = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            appGroupChange = true;
                        }
                    }
                    // Unregistered users and registered users with any changed group, phone, email
                    // or passport id are queued; the list can hold duplicates, which AutoRegUser
                    // removes.
                    if (user == null || (user != null && (appGroupChange || phoneChange || emailChange || kdPassportIdChange)))
                    {
                        userIds.Add(id);
                    }
                }
            }
            base.EndOperationTransaction(e);
        }

        public override void AfterExecuteOperationTransaction(AfterExecuteOperationTransaction e)
        {
            base.AfterExecuteOperationTransaction(e);
            // The registration call runs on a worker thread after the transaction, so its failures
            // cannot roll back the save.
            MainWorker.QuequeTask(Context, () =>
            {
                AutoRegUser(userIds);
            }, null);
        }

        private void SyncDynamicPasswordBindingStatus(BeginOperationTransactionArgs e)
        {
            IDynamicPasswordCardService dynamicPasswordSvc = ServiceHelper.GetService<IDynamicPasswordCardService>();
            foreach (DynamicObject item in e.DataEntitys)
            {
                // A missing card id is read as 0, meaning no card is bound.
                int iNewDynamicPasswordId = item["DynamicPassword_Id"] == null ? 0 : int.Parse(item["DynamicPassword_Id"].ToString());
                if (!item.DataEntityState.FromDatabase)
                {//新增时
                    if (iNewDynamicPasswordId != 0)
                    {
                        // A new user's card is marked with status "B" and the user's Id.
                        dynamicPasswordSvc.UpdateBindingStatus(base.Context, iNewDynamicPasswordId, "B", int.Parse(item["Id"].ToString()));
                    }
                }
                else
                {
                    //如果绑定改变
                    int iOrgDynamicPasswordId = DBUtils.ExecuteScalar<int>(base.Context, "select FDYNAMICPASSWORDID FROM T_SEC_USER WHERE FUSERID=@FUSERID", 0,
                        new SqlParam("@FUSERID", KDDbType.Int64, item["Id"]));//原有绑定 FDYNAMICPASSWORDID
                    // When the card changed, the old card is released with status "A" and user 0
                    // before the new one is bound; an unchanged id leaves both untouched.
                    if (iNewDynamicPasswordId != iOrgDynamicPasswordId)
                    {
                        if (iOrgDynamicPasswordId != 0)
                        {
                            dynamicPasswordSvc.UpdateBindingStatus(base.Context, iOrgDynamicPasswordId, "A", 0);
                        }
                        if (iNewDynamicPasswordId != 0)
                        {
                            dynamicPasswordSvc.UpdateBindingStatus(base.Context, iNewDynamicPasswordId, "B", int.Parse(item["Id"].ToString()));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 清除用户缓存。
        /// </summary>
        /// <param name="e"></param>
        private void ClearUserCache(EndOperationTransactionArgs e)
        {
            IPermissionService permissionService = ServiceHelper.GetService<IPermissionService>();
            foreach (DynamicObject item in e.DataEntitys)
            {
                // New users have no cached entry yet, so only users loaded from the database get
                // their cache cleared.
                if (!this.dctNewUser[item["Id"]])//非新增才清缓存
                    permissionService.ClearUserCache(this.Context, new List<string> { item["Id"].ToString() });
            }
        }

        private void SaveOrg(EndOperationTransactionArgs e)
        {
            BusinessInfo roleBusinessInfo;
            long currOrgId = Convert.ToInt64(this.Context.CurrentOrganizationInfo.ID);
            // Without a current organization, none of the password, org or role work below is
            // done.
            if (currOrgId <= 0) return;
            List<SqlObject> objList = new List<SqlObject>();
            roleBusinessInfo = this.GetRoleBusinessInfo();
            foreach (DynamicObject item in e.DataEntitys)
            {
                long userId = Convert.ToInt64(item["Id"]);
                DynamicProperty property = base.BusinessInfo.GetField("FPassword").DynamicProperty;
                string password = property.GetValue(item) as string;
                // The password valid date is set only for users whose password field has a value.
                if (!string.IsNullOrEmpty(password))
                {
                    var passwordPolicyService = new PasswordPolicyService();
                    passwordPolicyService.SetUserValidDate(this.Context, userId, password, "1", "");
                }

                this.SynchOrgData(item, objList);

                this.SynchRoleData(item, roleBusinessInfo, objList);
            }

            if (objList.Count > 0)
            {
                // All org and role statements collected for every user run together in one batch
                // call.
                DBUtils.ExecuteBatch(this.Context, objList);
            }
        }

        /// <summary>
        /// 自动注册用户。
        /// </summary>
        /// <param name="userIds"></param>
        private void AutoRegUser(List<long> userIds)
        {
            // Any failure is logged with its message only and not rethrown, since this runs on a
            // background worker.
            try
            {
                UserRegConfig userRegConfig = ServiceFactory.GetUserService(Context).GetUserRegConfig(Context);
                KDProduct productModel = ServiceFactory.GetDataCenterService(Context).GetProductModel(this.Context);
                // Registration sync needs the auto-sync setting on, a non-public-cloud product and
                // at least one queued id.
                if (userRegConfig.IsAutoSyncRegUser && !productModel.IsPublicCloud && userIds.Count > 0)
                {
                    System.Threading.Thread.Sleep(10000);//sleep防止死锁
                    string str = string.Empty;
                    foreach (long item in userIds)
                    {
                        str += $"{item},";
                    }
                    // Distinct drops ids queued more than once by the save.
                    ImportRegUserResult res = ServiceFactory.GetUserService(Context).RegUserSyncByUserIds(Context, userIds.Distinct().ToArray());
                    if (KDConfiguration.Current.IsStartWriteDebugLog)
                    {
                        LoggerWithContext.Info(Context, " BOS UserManageSavePlugIn AutoRegUser result:", KDObjectConverter.SerializeObject(res));
                    }
                }

                // This import is checked independently of the registration block above and
                // receives the ids without removing duplicates.
                if (KDConfiguration.Current.IsUpdateYZJInfo && userRegConfig.IsAutoSyncYZJUser)
                {
                    var xuntongResult = ServiceFactory.GetUserXunTongService(Context).ImportUsers(Context, userIds.ToArray(), false);
                    if (KDConfiguration.Current.IsStartWriteDebugLog)
                    {
                        LoggerWithContext.Info(Context, " BOS UserManageSavePlugIn AutoRegUser xuntongResult:", KDObjectConverter.SerializeObject(xuntongResult));
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerWithContext.Info(this.Context, "BOS UserManageSavePlugIn AutoRegUser result:", ex.Message);
            }
        }


        public void SynchOrgData(DynamicObject data, List<SqlObject> saveObjects)
        {
            long userId = Convert.ToInt64(data["Id"]);
            var details = data["Userorg"] as DynamicObjectCollection;
            // A default org link is added only in single-organization mode when the user's org
            // collection exists but is empty.
            if (!this.Context.IsMultiOrg && details != null && details.Count() == 0)
            {
                //默认赋予系统的组织
                DynamicObject dyObj = new DynamicObject(details.DynamicCollectionItemPropertyType);
                var sequenceReader = new SequenceReader(this.Context);
                // One new key from the T_SEC_USERORG sequence is used as the entry id of the
                // inserted row.
                long[] item = sequenceReader.GetSequence<long>("T_SEC_USERORG", 1).ToArray<long>();
                saveObjects.Add(new SqlObject(@"INSERT INTO [T_SEC_USERORG]
                                   ([FENTITYID]
                                   ,[FORGID]
                                   ,[FUSERID])
                             VALUES
                                   (@FENTITYID
                                   ,@FORGID
                                   ,@FUSERID)", new List<SqlParam>()
                                    {
                                        new SqlParam("@FEntityID",KDDbType.Int64,item[0]),
                                        new SqlParam("@FORGID",KDDbType.Int64,data["FOrgId_Id"]),
                                        new SqlParam("@FUSERID",KDDbType.Int64,userId),
                                    }));
            }
        }

        public void SynchRoleData(DynamicObject data, BusinessInfo roleBusinessInfo, List<SqlObject> saveObjects)
        {
            long userId = Convert.ToInt64(data["Id"]);
            var details = data["Userorg"] as DynamicObjectCollection;
            // Role ids are gathered from the EntityRole rows of every org entry, so one list
            // covers all the user's organizations.
            List<long> itemEntryIds = details.SelectMany(p => (DynamicObjectCollection)p["EntityRole"]).Select(p1 => Convert.ToInt64(p1["FRoleID_Id"])).ToList();
            IViewService svc = ServiceHelper.GetService<IViewService>();
            var oldRoles = svc.Load(Context, roleBusinessInfo.GetDynamicObjectType(),
                new Kingdee.BOS.Core.SqlBuilder.QueryBuilderParemeter { FormId = "SEC_KDRoles", FilterClauseWihtKey = $"FUserId={userId}" });
            foreach (var oldRole in oldRoles)
            {
                // Roles no longer in the form's list get a DELETE for each role-user row that
                // belongs to this user.
                if (!itemEntryIds.Contains(Convert.ToInt64(oldRole["Id"])))
                {
                    var roleUser = oldRole["RoleUser"] as DynamicObjectCollection;
                    for (int i = roleUser.Count - 1; i >= 0; i--)
                    {
                        if (Convert.ToInt64(roleUser[i]["UserId_Id"]) == userId)
                        {
                            saveObjects.Add(new SqlObject(@"DELETE FROM T_SEC_ROLEUSER WHERE FEntityID=@FEntityID"
                                , new SqlParam("@FEntityID", DbType.Int64, roleUser[i]["Id"])));
                        }
                    }
                }
            }
            // With no roles assigned, only the deletes above are queued.
            if (ListUtils.IsEmpty(itemEntryIds))
                return;
            object[] primaryKeys = new object[itemEntryIds.Count];
            for (int i = 0; i < itemEntryIds.Count; i++)
            {
                primaryKeys[i] = itemEntryIds[i];
            }
            var dctAddItems = new Dictionary<DynamicObject, object>();
            // Loads the assigned roles by key so that only those still missing this user receive a
            // new row.
            DynamicObject[] roleDs = svc.Load(Context, primaryKeys, roleBusinessInfo.GetDynamicObjectType());
            foreach (var roleD in roleDs)
            {
                var roleUsers = roleD["RoleUser"] as DynamicObjectCollection;
                var existUser = roleUsers.Where(p => Convert.ToInt64(p["UserId_Id"]) == userId);
                if (ListUtils.IsEmpty(existUser))
                {
                    DynamicObject dyRoleUser = new DynamicObject(roleUsers.DynamicCollectionItemPropertyType);
                    dyRoleUser["UserId_Id"] = userId;
                    roleUsers.Add(dyRoleUser);
                    // Each new role-user row is mapped to its role's Id, which supplies FROLEID
                    // for the INSERT below.
                    dctAddItems.Add(dyRoleUser, roleD["Id"]);
                }
            }
            if (!ListUtils.IsEmpty(dctAddItems))
            {
                var dyType = dctAddItems.First().Key.DynamicObjectType;
                var sequenceReader = new SequenceReader(Context);
                // Primary keys are assigned from the sequence before the loop, because each INSERT
                // reads item.Key["Id"].
                sequenceReader.AutoSetPrimaryKey(dctAddItems.Keys, dyType);
                foreach (var item in dctAddItems)
                {
                    saveObjects.Add(new SqlObject(@"INSERT INTO [T_SEC_ROLEUSER]
                                   ([FENTITYID]
                                   ,[FROLEID]
                                   ,[FUSERID])
                             VALUES
                                   (@FENTITYID
                                   ,@FROLEID
                                   ,@FUSERID)", new List<SqlParam>()
                                    {
                                        new SqlParam("@FEntityID",DbType.Int64,item.Key["Id"]),
                                        new SqlParam("@FROLEID",DbType.Int64,item.Value),
                                        new SqlParam("@FUSERID",DbType.Int64,item.Key["UserId_Id"]),
                                    }));
                }
            }
        }

        private BusinessInfo GetRoleBusinessInfo()
        {
            MetaDataService service = new MetaDataService();
            FormMetadata metaData = service.Load(this.Context, "SEC_KDRoles", true) as FormMetadata;
            // The role form's business info supplies the object type used to load roles in
            // SynchRoleData.
            return metaData.BusinessInfo;
        }

        /// <summary>
        /// 服务端验证器
        /// </summary>
        /// <param name="e"></param>
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            // The validator is attached to the header entity key "FBillHead", so it checks each
            // saved user record.
            e.Validators.Add(new UserSaveValidator() { EntityKey = "FBillHead" });
            base.OnAddValidators(e);
        }
    }
}
