/*
 * Validates user records before they are saved. First, any account or name containing a single
 * quote is rejected, and if that happens nothing else is checked. Otherwise it loads from
 * T_SEC_USER, once per batch, the users whose name equals an incoming account, whose account
 * equals an incoming name, and whose phone equals an incoming phone. It then checks each entity
 * against those lookups and for repeated organizations in its own org rows, may rebuild its app
 * group string from its org roles, and registers it with the product-model user registration. When
 * the pass marks a group change, a new timestamp is saved as a management-site parameter and as an
 * administrator user parameter, and failures there are only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.UserManager;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Objects;
using Kingdee.BOS.Core.Objects.Permission;
using Kingdee.BOS.Core.Objects.Post;
using Kingdee.BOS.Core.Objects.UserManager;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.DataEntity;
using Kingdee.BOS.Log;
using Kingdee.BOS.MC.ServiceFacade.KDServiceClient;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ProductModel;
using Kingdee.BOS.Resource;
using Kingdee.BOS.SQL;
using Kingdee.BOS.Util;
using Kingdee.BOS.VerificationHelper;

namespace Kingdee.BOS.App.ServicePlugIn.UserManage
{
    /// <summary>
    /// Every error raised here is ErrorLevel.FatalError and carries the entity's Id,
    /// DataEntityIndex and RowIndex, so the save host can point at the offending row.
    /// </summary>
    internal class UserSaveValidator : AbstractValidator
    {
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            // Both quote checks scan the whole batch before the result is tested, so every
            // offending account and name is reported in one pass.
            var chechAccountFlag = CheckSpecialCharacters(dataEntities, "UserAccount", validateContext, ResManager.LoadKDString("[用户账户]不能包含特殊字符 ' ", "002006030027442", SubSystemType.BOS,
                new object[0]));
            var checkNameFlag = CheckSpecialCharacters(dataEntities, "Name", validateContext, ResManager.LoadKDString("[用户名称]不能包含特殊字符 ' ", "002006030027443", SubSystemType.BOS,
                new object[0]));
            // If either check failed, none of the duplicate, phone, organization or group steps
            // run for any entity in the batch.
            if (!chechAccountFlag || !checkNameFlag)
            {
                return;
            }
            // accountItems maps stored user names that equal an incoming account to that user's
            // id, and userItems maps stored accounts that equal an incoming name. So an account
            // colliding with another user's name, or a name colliding with another user's account,
            // is caught.
            var accountItems = GetAccountOrNameList(dataEntities, "UserAccount", "FName");
            var userItems = GetAccountOrNameList(dataEntities, "Name", "FUserAccount");
            // Phones are queried once for the batch here rather than once per entity inside the
            // loop.
            var userPhones = GetPhones(dataEntities);
            var phoneExistMessage = ResManager.LoadKDString("用户【{0}】已经设置移动电话【{1}】，移动电话不能重复，请修改移动电话！", "002006000002918", SubSystemType.BOS, new object[0]);

            var orgExistMessage = ResManager.LoadKDString("检测到保存的数据中存在相同的组织【{0}】，请修改后重新保存！", "002006030032966", SubSystemType.BOS,
                new object[0]);

            bool isChangedGroup = false;

            foreach (var dataEntity in dataEntities)
            {
                CheckAccountOrNameError(accountItems, dataEntity, validateContext, "UserAccount",
                    ResManager.LoadKDString("检测到系统中，存在与当前用户账号“{0}”相同的用户名称！", "002006030013645", SubSystemType.BOS,
                        new object[0]));
                CheckAccountOrNameError(userItems, dataEntity, validateContext, "Name", ResManager.LoadKDString("检测到系统中，存在与当前用户名称“{0}”相同的用户账号！", "002006030013648", SubSystemType.BOS,
                    new object[0]));
                this.CheckPhoneError(userPhones, dataEntity, validateContext, phoneExistMessage);
                this.CheckOrgError(dataEntity, validateContext, orgExistMessage);

                bool isChangedGroupTemp = false;
                // ChekUserAutoGroup runs before CheckAppGroup because it may rewrite FAppGroup,
                // and the registration in CheckAppGroup reads that field.
                ChekUserAutoGroup(dataEntity);

                CheckAppGroup(dataEntity, validateContext, ref isChangedGroupTemp);

                // Once any entity sets the flag it stays true for the rest of the batch, the same
                // as isChangedGroup || isChangedGroupTemp.
                isChangedGroup = isChangedGroup ? isChangedGroup : isChangedGroupTemp;
            }

            try
            {
                if (isChangedGroup)
                {
                    // The timestamp is taken in ticks from the server time service, and the same
                    // value is written to both stores below.
                    long timeStamp = ServiceFactory.GetTimeService(ctx).GetSystemDateTime(ctx).Ticks;
                    MCSysParameterProxy proxy = new MCSysParameterProxy();
                    proxy.HostURL = KDConfiguration.Current.ManagementSiteUrl;
                    proxy.SetParamter("UserGroupInfoTimeStamp", timeStamp.ToString(), string.Empty);
                    ServiceFactory.GetUserParameterService(ctx).Save(ctx, "UserGroupInfoTimeStamp", FormConst.AdministratorID, timeStamp.ToString(), string.Empty, true);
                }
            }
            catch (Exception ex)
            {
                // A failure to publish the timestamp is logged at Info level and does not add a
                // validation error, so the save still proceeds.
                LoggerWithContext.Info(ctx, "BOS Save User", ex.Message);
            }
        }

        /// <summary>
        /// Returns false if any entity's property contains a single quote, and adds one error for
        /// each such entity. Null, empty and whitespace values are skipped and count as passing.
        /// </summary>
        private bool CheckSpecialCharacters(ExtendedDataEntity[] dataEntities, string propertyName, ValidateContext validateContext, string strMessage)
        {
            var result = true;
            foreach (var value in dataEntities)
            {
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(value.DataEntity[propertyName]) && (value.DataEntity[propertyName]).ToString().Contains("'"))
                {
                    validateContext.AddError(value.DataEntity, new ValidationErrorInfo(
                        ((value[propertyName])).ToString(),
                        (value.DataEntity["Id"]).ToString(),
                        value.DataEntityIndex,
                        value.RowIndex,
                        (value.DataEntity["Id"]).ToString(),
                        string.Format(strMessage, value[propertyName]),
                        (value[propertyName]).ToString(),
                        ErrorLevel.FatalError));
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Looks up the property upper-cased in the map built by GetAccountOrNameList. For example,
        /// incoming account "admin" on user 100, with a stored user 200 named "Admin", gives key
        /// "ADMIN" mapped to 200; since 200 ≠ 100, an error is added. A blank value, a value with
        /// no match, or a match on the same user id adds nothing.
        /// </summary>
        private void CheckAccountOrNameError(Dictionary<string, long> dctItems, ExtendedDataEntity value, ValidateContext validateContext, string propertyName, string message)
        {
            var propertyObj = value[propertyName];
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(propertyObj))
            {
                return;
            }

            long accountOrNameId = 0;
            if (!dctItems.TryGetValue(propertyObj.ToString().ToUpperInvariant(), out accountOrNameId))
            {
                return;
            }

            var currentUserId = Convert.ToInt64(value.DataEntity["Id"]);
            // A match on the entity's own Id is the user's own stored record, not a clash.
            if (accountOrNameId == currentUserId)
            {
                return;
            }
            validateContext.AddError(value.DataEntity, new ValidationErrorInfo(
                (propertyObj).ToString(),
                (value.DataEntity["Id"]).ToString(),
                value.DataEntityIndex,
                value.RowIndex,
                (value.DataEntity["Id"]).ToString(),
                string.Format(message, propertyObj),
                (propertyObj).ToString(),
                ErrorLevel.FatalError));
        }

        /// <summary>
        /// Queries T_SEC_USER for rows whose strSelectKey column equals any incoming non-blank
        /// value of strPropertyName, and returns them keyed by the upper-cased column value with
        /// the user id as the value. The column name is put into the SQL text, while the values go
        /// in as parameters.
        /// </summary>
        private Dictionary<string, long> GetAccountOrNameList(ExtendedDataEntity[] dataEntities, string strPropertyName, string strSelectKey)
        {
            var dctItems = new Dictionary<string, long>();

            var accounts = dataEntities.Where(p => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(p.DataEntity[strPropertyName])).Select(p => p.DataEntity[strPropertyName]).ToArray();
            // With no non-blank values, no query is issued and the empty map means no clash for
            // anyone.
            if (!accounts.Any())
            {
                return dctItems;
            }

            var sqlParams = new List<SqlParam>();
            var paramNames = new List<string>();
            for (int i = 0; i < accounts.Length; i++)
            {
                // Three values give the list "@P0,@P1,@P2", one parameter per value, in batch
                // order.
                paramNames.Add("@P" + i);
                sqlParams.Add(new SqlParam("@P" + i, KDDbType.String, accounts[i].ToString()));
            }

            var sql = $"select fuserid,{strSelectKey} from t_sec_user where {strSelectKey} in({string.Join(",", paramNames)})";

            using (var reader = DBUtils.ExecuteReader(Context, sql, sqlParams))
            {
                while (reader.Read())
                {
                    // Keys are upper-cased so CheckAccountOrNameError can match regardless of
                    // case. Dictionary.Add throws ArgumentException if two returned rows share the
                    // same upper-cased value.
                    dctItems.Add(reader.GetValue<string>(strSelectKey).ToUpperInvariant(), reader.GetValue<long>("fuserid"));
                }
            }
            return dctItems;
        }


        /// <summary>
        /// Reports organizations that appear more than once among the entity's Userorg rows, judged
        /// by FOrgID_Id. The name is added for every repeat after the first: rows for orgs A, B, A,
        /// A give "A,A". All repeats go into a single error on the entity.
        /// </summary>
        public void CheckOrgError(ExtendedDataEntity value, ValidateContext validateContext, string message)
        {
            List<string> name = new List<string>();
            List<String> orgids = new List<String>();
            object orglist = value["Userorg"];
            if (orglist != null)
            {
                var orgCollection = (DynamicObjectCollection)orglist;
                foreach (var row in orgCollection)
                {
                    if (row["FOrgID"] != null)
                    {
                        //取组织id
                        String orgName = ObjectUtils.GetString(((DynamicObject)row["FOrgID"])["Name"]);
                        // Duplicates are detected by id, but the error shows the name from the
                        // referenced FOrgID object.
                        String orgid = ObjectUtils.GetString(row["FOrgID_Id"]);

                        if (orgids.Contains(orgid))
                        {
                            name.Add(orgName);
                            continue;
                        }
                        orgids.Add(orgid);
                    }
                }
            }
            // No repeated organization means no error.
            if (name.Count() == 0)
            {
                return;
            }
            var names = string.Join(",", name);
            validateContext.AddError(value.DataEntity, new ValidationErrorInfo(
                names,
                (value.DataEntity["Id"]).ToString(),
                value.DataEntityIndex,
                value.RowIndex,
                (value.DataEntity["Id"]).ToString(),
                string.Format(message, names),
                names,
                ErrorLevel.FatalError));
        }

        /// <summary>
        /// 检查用户的权限组是否有变更
        /// </summary>
        /// <param name="value"></param>
        /// <param name="validateContext"></param>
        private void CheckAppGroup(ExtendedDataEntity value, ValidateContext validateContext, ref bool isChangedGroup)
        {
            // The registration config and product model are fetched again for each entity, because
            // this runs inside the per-entity loop.
            UserRegConfig config = ServiceFactory.GetUserService(Context).GetUserRegConfig(Context);
            IDataCenterService service = ServiceHelper.GetService<IDataCenterService>();
            KDProduct productModel = service.GetProductModel(Context);
            var appgroup = value["FAppGroup"] == null ? string.Empty : value["FAppGroup"].ToString().Trim();
            var userAccount = value["UserAccount"] == null ? string.Empty : value["UserAccount"].ToString().Trim();
            var phone = value["Phone"] == null ? string.Empty : value["Phone"].ToString().Trim();
            var sex = value["FSex"] == null ? string.Empty : value["FSex"].ToString().Trim();
            var email = value["Email"] == null ? string.Empty : value["Email"].ToString().Trim();
            var isForbidden = value["FForbidStatus"] == null ? string.Empty : value["FForbidStatus"].ToString().Trim();
            var cloudAccount = value["FKdPassportId"] == null ? string.Empty : value["FKdPassportId"].ToString().Trim();
            // Unlike the fields above, Name is read without a null guard.
            var userName = value["Name"].ToString();

            var uid = value.DataEntity["Id"] == null ? 0L : long.Parse(value.DataEntity["Id"].ToString());
            // The registered user is matched by exact user name; currentRegUser stays null when no
            // registered user has this name.
            var currentRegUser = productModel.RegUsers.FirstOrDefault(u => u.UserName == userName);
            var changeCPhone = currentRegUser != null && !currentRegUser.Phone.Contains("@") && currentRegUser.Phone != phone;
            var changeCKDPhone = currentRegUser != null && currentRegUser.KDPassportId != cloudAccount;
            var changeCPhone1 = currentRegUser != null && currentRegUser.Phone.Contains("@") && currentRegUser.Phone != email;
            var changeCAccount = currentRegUser != null && currentRegUser.UserAccount != userAccount;
            string tradeListID = string.Empty;

            tradeListID = StringUtils.GetFirstString(new List<string>() { phone, email });

            // The flag is set before the registration condition, so any entity that reaches this
            // line marks the batch as changed, whether or not registration runs or succeeds.
            isChangedGroup = true;
            // Registration only happens when the product model registers users on the database or
            // the config turns on automatic sync.
            if (productModel.IsRegisterUserOnDB || config.IsAutoSyncRegUser)
            {
                var name = value["Name"].ToString();
                // Commas separate fields in the registration string, so group separators become
                // pipes: "G1,G2" becomes "G1|G2".
                var appGroups = appgroup.Replace(',', '|');

                // Builds one semicolon-terminated record of eight comma-separated fields: cloud
                // account, name twice, account, an empty field, groups, another empty field, then
                // the phone-or-email trade id.
                string regEx = string.Format("{0},{1},{2},{3},{4},{5},{6},{7};", cloudAccount, name, name, userAccount, string.Empty, appGroups, string.Empty, tradeListID);
                var users = RegUserHelper.GetRegUsers(regEx, productModel.K3CloudProductInstanceID, "K3Cloud_ERP").ToList();

                foreach (var user in users)
                {
                    // Each parsed user is tied to the current data center and to this entity's
                    // user id, which is 0 when Id is null.
                    user.DataCenterID = Context.DBId;
                    user.UserID = uid;
                }
                ResultInfo resInfo = BusinessObjectUsers.RegisterUser(Context, users);
                // A failed registration becomes a fatal error carrying the service's own message,
                // and the entity's processing ends here.
                if (!resInfo.Successful)
                {
                    validateContext.AddError(value.DataEntity, new ValidationErrorInfo(
                        name,
                        (value.DataEntity["Id"]).ToString(),
                        value.DataEntityIndex,
                        value.RowIndex,
                        (value.DataEntity["Id"]).ToString(),
                        resInfo.Message,
                        name,
                        ErrorLevel.FatalError));
                    return;
                }

                try
                {
                    if (!string.IsNullOrEmpty(cloudAccount) &&
                        productModel.IsRegisterUserControlPolicyV2)
                    {
                    }
                }
                catch (Exception ex)
                {
                    LoggerWithContext.Error(Context, "UserSaveValidator.CheckAppGroup", ex.Message, ex);
                }
            }
        }
        /// <summary>
        /// 取手机号
        /// </summary>
        /// <param name="dataEntities"></param>
        /// <returns></returns>
        private List<UserSaveValidator.UserInfo> GetPhones(ExtendedDataEntity[] dataEntities)
        {
            // Returns the stored users whose phone matches any non-blank phone in the batch, as
            // UserInfo rows of id, name and phone.
            List<UserInfo> UserInfos = new List<UserInfo>();
            string strPropertyName = "Phone";
            var Phones = dataEntities.Where(p => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(p.DataEntity[strPropertyName])).Select(p => p.DataEntity[strPropertyName].ToString()).ToArray();
            // 计算每个Phone的SHA256值，存储到列表
            List<string> phoneShaValues = new List<string>();
            string hash;
            // 遍历并计算每个Phone的SHA256值
            foreach (string phone in Phones)
            {
                // A SHA-256 hash is computed for every phone, but the hashes are only used when
                // phone encryption is turned on.
                hash = AesEncrypUtils.GetSha256Hash(phone);
                phoneShaValues.Add(hash);
            }
            // With no phones in the batch, no query is issued and the empty list makes
            // CheckPhoneError return at once.
            if (Phones.Length == 0)
            {
                return UserInfos;
            }
            List<SqlParam> sqlParams = null;
            var encryFields = new List<EncryptFieldInfo>();
            // FPHONE is passed to DBExtendUtils.ExecuteReader as an encrypted field.
            encryFields.Add(new EncryptFieldInfo("FPHONE"));
            //拼接查询语句
            var sql = "select U.FUSERID,U.FPHONE,U.FNAME from T_SEC_USER U ";
            UserOptionConfig userOptionConfig = ServiceFactory.GetUserXunTongService(this.Context).GetUserOperationConfig(this.Context);
            // With encryption on, phones are matched through the FPHONE_SHA hash column; otherwise
            // the plain FPHONE column is compared.
            if (userOptionConfig.UserPhoneEncry)
            {
                sql += $" where EXISTS (SELECT 1 FROM TABLE(fn_StrSplit(@FPHONE_SHA, ',',3)) B WHERE B.FID=U.FPHONE_SHA) ";
                // The distinct values go in as one table parameter that fn_StrSplit expands into
                // rows for the EXISTS match.
                sqlParams = new List<SqlParam> { new SqlParam("@FPHONE_SHA", KDDbType.udt_nvarchartable, phoneShaValues.Distinct().ToArray()) };
            }
            else
            {
                sql += $" where EXISTS (SELECT 1 FROM TABLE(fn_StrSplit(@FPHONE, ',',3)) B WHERE B.FID=U.FPHONE) ";
                sqlParams = new List<SqlParam> { new SqlParam("@FPHONE", KDDbType.udt_nvarchartable, Phones.Distinct().ToArray()) };
            }
            using (var reader = DBExtendUtils.ExecuteReader(this.Context, sql, sqlParams, encryFields))
            {
                while (reader.Read())
                {
                    UserInfos.Add(new UserInfo(reader.GetValue<long>("FUSERID"), reader.GetValue<string>("FNAME"), reader.GetValue<string>("FPHONE")));
                }
            }
            return UserInfos;
        }
        /// <summary>
        /// 检查手机号
        /// </summary>
        /// <param name="userPhones"></param>
        /// <param name="value"></param>
        /// <param name="validateContext"></param>
        /// <param name="message"></param>
        private void CheckPhoneError(List<UserInfo> userPhones, ExtendedDataEntity value, ValidateContext validateContext, string message)
        {
            string strPropertyName = "Phone";
            // Returns when the entity has no phone or the batch lookup found no stored phones.
            if (value[strPropertyName] == null || userPhones == null || userPhones.Count() == 0)
            {
                return;
            }
            string phone = value[strPropertyName].ToString();

            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(phone))
            {
                // Takes the first stored user whose phone equals this one exactly, so the
                // comparison is case and whitespace sensitive.
                var first = userPhones.FirstOrDefault(u => (u.Phone == phone));
                if (first == null)
                {
                    return;
                }
                var currentUserId = Convert.ToInt64(value.DataEntity["Id"]);
                // Matching its own stored record is not a duplicate.
                if (first.Id == currentUserId)
                {
                    return;
                }
                // The message names the other user and the phone that user already holds.
                validateContext.AddError(value.DataEntity, new ValidationErrorInfo(
                    (phone).ToString(),
                    (value.DataEntity["Id"]).ToString(),
                    value.DataEntityIndex,
                    value.RowIndex,
                    (value.DataEntity["Id"]).ToString(),
                    string.Format(message, first.Name, first.Phone),
                    (phone).ToString(),
                    ErrorLevel.FatalError));
            }
        }

        /// <summary>
        /// 如果开启了自动分配权限组的功能，则根据授权，设置默认权限组【授权默认权限组的功能可以关闭或开启】
        /// </summary>
        /// <param name="value"></param>
        private void ChekUserAutoGroup(ExtendedDataEntity value)
        {
            // Everything is inside the try, so any exception is logged at Info level and FAppGroup
            // keeps whatever value it had.
            try
            {
                // The Id is parsed as int, so an Id beyond Int32 range makes int.Parse throw, and
                // the catch below handles it.
                int uid = value.DataEntity["Id"] == null ? 0 : int.Parse(value.DataEntity["Id"].ToString());
                PostRoleConfig config = ServiceFactory.GetService<IStaffPostAboutService>(this.Context).GetPostRoleIntegrationConfig(this.Context);
                // When automatic group setting is off, FAppGroup is left exactly as the user
                // entered it.
                if (!config.IsAutoSetGroup)
                {
                    //未开启不处理
                    return;
                }
                List<long> exPostUIDs = ServiceFactory.GetService<IStaffPostAboutService>(this.Context).GetExtUesrId(this.Context);
                // Users in the service's exception list keep their groups untouched.
                if (exPostUIDs.Contains(uid))
                {
                    //手工调过或已经处理过
                    return;
                }
                // A user with no organization rows gets FAppGroup cleared.
                if (value["Userorg"] == null)
                {
                    value["FAppGroup"] = null;
                    return;
                }

                List<long> roleids = new List<long>();

                var orglist = (DynamicObjectCollection)value["Userorg"];
                foreach (var row in orglist)
                {
                    var groups = row["EntityRole"];
                    if (groups != null)
                    {
                        var groupCollection = (DynamicObjectCollection)row["EntityRole"];

                        foreach (var group in groupCollection)
                        {
                            // Role ids are collected from the EntityRole rows of every
                            // organization, so the same role can appear more than once.
                            var roleid = int.Parse(ObjectUtils.GetString(group["FRoleId_Id"]));
                            roleids.Add(roleid);
                        }
                    }
                }

                // No roles on any organization also clears FAppGroup.
                if (roleids.Distinct().Count() == 0)
                {
                    value["FAppGroup"] = null;
                    return;
                }
                roleids = roleids.Distinct().ToList();
                var result = ServiceFactory.GetService<IStaffPostAboutService>(this.Context).GetGroupAppByRoleId(this.Context, roleids);
                // A failed lookup is only logged; the code still goes on to read result.Result.
                if (!result.Successful)
                {
                    LoggerWithContext.Info(this.Context, "BOS", string.Format("Save User Group Error:{0}", result.Message));
                }
                List<string> appGroups = new List<string>();
                foreach (RoleAppGroupLink group in result.Result)
                {
                    appGroups.AddRange(group.AppGroups);
                }
                // App groups are de-duplicated across roles and joined with commas: link results
                // ["G1","G2"] and ["G1"] give "G1,G2".
                value["FAppGroup"] = appGroups.Distinct().JoinEx(",", false);
            }
            catch (Exception ex)
            {
                LoggerWithContext.Info(this.Context, "BOS ChekUserAutoGroup", ex.Message);
            }
        }

        private class IdName
        {
            public long id { get; set; }
            public string name { get; set; }
        }

        /// <summary>
        /// Holds one stored user row read by GetPhones, so CheckPhoneError can tell which user owns
        /// a phone.
        /// </summary>
        private class UserInfo
        {
            public long Id { get; set; }
            public string Name { get; set; }
            public string Phone { get; set; }
            public UserInfo(long id, string name, string phone)
            {
                Id = id;
                Name = name;
                Phone = phone;
            }
        }
    }
}
