/*
 * Runs the user, role, password, card, passport and configuration plug-ins through Job.Run against
 * SQLite and checks stored rows, validation errors, messages and the platform calls they record.
 * Run drops every null argument before the call, Param adds a parameter row for organization 0,
 * and Rows turns a show query into comma-joined strings where nulls become empty fields. User and
 * Org build the anonymous user entities, each organization carrying its role list. The last test
 * calls DBUtils directly to check how it translates conditional statements, parameter names and
 * table parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Microsoft.Data.Sqlite;
using PlugInHost;
using Xunit;

namespace ServicePlugIn.Tests
{
    /// <summary>user management: saving, forbidding, mailbox registration, passwords, passports, dynamic password cards,
    /// SHR settings, role users and batch organization distribution</summary>
    public class UserManageJobTests
    {
        private const string Ns = "Kingdee.BOS.App.ServicePlugIn.";
        private const string Users = "INSERT INTO T_SEC_USER (FUSERID, FNAME) VALUES (100001, N'张三'), (100002, N'李四'), (100003, N'王五')";
        private const string Roles = "INSERT INTO T_SEC_ROLE (FROLEID, FNUMBER) VALUES (10, 'R10'), (11, 'R11'), (12, 'R12')";

        /// <summary>a job on a form: the keys that are null are left out of the input</summary>
        private static RunResult Run(string plugin, string form, string operation, object entities = null, object ids = null,
            string[] sql = null, string[] show = null, object context = null, object cloud = null)
        {
            Dictionary<string, object> input = new Dictionary<string, object>
            {
                { "plugin", Ns + plugin }, { "form", form }, { "operation", operation }, { "entities", entities }, { "ids", ids },
                { "sql", sql }, { "show", show }, { "context", context }, { "cloud", cloud }
            };
            // Keys are left out, never sent as null, so a test passing only ids has no entities
            // key.
            return Job.Run(input.Where(p => p.Value != null).ToDictionary(p => p.Key, p => p.Value));
        }

        private static string Param(int id, string objectId, string json)
        {
            // The JSON sits inside a single-quoted SQL literal, so it must hold no single quote.
            return $"INSERT INTO T_BAS_SYSPARAMETER (FID, FORGID, FPARAMETEROBJID, FPARAMETERS) VALUES ({id}, 0, '{objectId}', '{json}')";
        }

        private static string[] Rows(RunResult result, int show)
        {
            // Convert.ToString turns DBNull into an empty string, so a null column shows as an
            // empty field, as in "100002,1,".
            return result.Show(show).Rows.Cast<System.Data.DataRow>().Select(r => string.Join(",", r.ItemArray.Select(Convert.ToString))).ToArray();
        }

        private static object User(long id, string name, string phone = null, object userorg = null, string account = null)
        {
            // A user in use with account "u" plus the id unless given, no mailbox account,
            // unregistered and without organizations.
            return new { Id = id, Name = name, UserAccount = account ?? "u" + id, Phone = phone, ForbidStatus = "A", MBAccont = "", RegState = false, Userorg = userorg ?? new object[0] };
        }

        private static object Org(long orgId, params long[] roleIds)
        {
            // One role row per id; Org(1) has no roles.
            return new { FOrgID_Id = orgId, FOrgID = new { Id = orgId, Name = "org" + orgId }, EntityRole = roleIds.Select(r => new { FRoleID_Id = r }).ToArray() };
        }

        /// <summary>
        /// The LEFT JOIN keeps a user organization without roles as a row ending in an empty field;
        /// the second query lists T_SEC_ROLEUSER pairs.
        /// </summary>
        private static readonly string[] UserRoles =
        {
            "SELECT U.FUSERID, U.FORGID, M.FROLEID FROM T_SEC_USERORG U LEFT JOIN T_SEC_USERROLEMAP M ON M.FENTITYID = U.FENTITYID ORDER BY U.FUSERID, U.FORGID, M.FROLEID",
            "SELECT FROLEID, FUSERID FROM T_SEC_ROLEUSER ORDER BY FROLEID, FUSERID"
        };

        [Fact]
        public void UserSaveKeepsRolesCardsAndDefaultPasswordInStep()
        {
            // User 100001 keeps organization 1 with roles 10 and 12 and changes mailbox account
            // and card; new user 100005 gets organization 2 with role 10. Stored before, user
            // 100001 holds roles 10 and 11 as role user, is registered and uses card 1.
            var result = Run("UserManage.UserManageSavePlugIn", "SEC_User", "Save",
                entities: new object[]
                {
                    new { Id = 100001, Name = "张三", UserAccount = "zs", ForbidStatus = "A", MBAccont = "zs2", RegState = true, DynamicPassword_Id = 2, Userorg = new[] { Org(1, 10, 12) } },
                    User(100005, "赵六", userorg: new[] { Org(2, 10) })
                },
                sql: new[]
                {
                    "INSERT INTO T_SEC_USER (FUSERID, FNAME, FMBACCONT, FREGSTATE, FDYNAMICPASSWORDID) VALUES (100001, N'张三', 'zs', 1, 1)", Roles,
                    "INSERT INTO T_SEC_ROLEUSER (FENTITYID, FROLEID, FUSERID) VALUES (1, 10, 100001), (2, 11, 100001)",
                    "INSERT INTO T_SEC_DYNAMICPASSWORD (FID, FSERIALNUMBER, FBINDINGSTATUS, FUSERID) VALUES (1, 'DP1', 'B', 100001), (2, 'DP2', 'A', 0)",
                    Param(1, "SEC_PasswordPolicy", "{\"DefaultPwd\": \"Kd@1\"}")
                },
                show: UserRoles.Concat(new[] { "SELECT FID, FBINDINGSTATUS, FUSERID FROM T_SEC_DYNAMICPASSWORD ORDER BY FID", "SELECT FREGSTATE FROM T_SEC_USER WHERE FUSERID = 100001" }).ToArray());

            Assert.True(result.IsSuccess, result.Text);
            Assert.Equal(new[] { "100001,1,10", "100001,1,12", "100005,2,10" }, Rows(result, 0));
            // Role user pairs follow the organization roles: 11 of user 100001 goes, and 10 and 12
            // of user 100001 and 10 of user 100005 are present.
            Assert.Equal(new[] { "10,100001", "10,100005", "12,100001" }, Rows(result, 1));
            // Card 1 is freed (status A, user 0) and card 2 bound to user 100001.
            Assert.Equal(new[] { "1,A,0", "2,B,100001" }, Rows(result, 2));
            // The registration state ends at 0 although the entity sends true, with the mailbox
            // account changed from zs to zs2.
            Assert.Equal(new[] { "0" }, Rows(result, 3));
            // New user 100005 gets the policy parameter's default password with validDate=1.
            Assert.Contains("INFO PasswordPolicyService.SetUserValidDate userId=100005 password=Kd@1 validDate=1 remark=", result.PlatformCalls);
            Assert.Contains("PermissionService.ClearUserCache userIds=100001", result.PlatformCalls);
        }

        [Fact]
        public void UserSaveGivesASingleOrganizationUserTheUsersOrganization()
        {
            // Without multiple organizations each user's FOrgId_Id becomes its one organization
            // row, also for the second entity with no Userorg at all.
            var result = Run("UserManage.UserManageSavePlugIn", "SEC_User", "Save", context: new { isMultiOrg = false },
                entities: new object[] { new { Id = 100001, Name = "张三", ForbidStatus = "A", FOrgId_Id = 1, Userorg = new object[0] }, new { Id = 100002, Name = "李四", ForbidStatus = "A", FOrgId_Id = 1 } },
                show: new[] { "SELECT FUSERID, FORGID FROM T_SEC_USERORG ORDER BY FUSERID" });

            Assert.True(result.IsSuccess, result.Text);
            Assert.Equal(new[] { "100001,1", "100002,1" }, Rows(result, 0));
        }

        [Fact]
        public void UserSaveValidatorRefusesQuotesTakenPhonesNamesAndTwiceTheSameOrganization()
        {
            string[] sql = { "INSERT INTO T_SEC_USER (FUSERID, FNAME, FUSERACCOUNT, FPHONE) VALUES (100002, N'李四', 'lisi', '13800000002')" };
            // A quote in the name gives one validation error and the save fails.
            var quote = Run("UserManage.UserManageSavePlugIn", "SEC_User", "Save", sql: sql, entities: new[] { User(100006, "O'Neil") });
            Assert.Equal("[用户名称]不能包含特殊字符 ' ", Assert.Single(quote.Result.ValidationErrors).Message);
            Assert.False(quote.IsSuccess);

            // Each of the first three users fails one check: a phone user 100002 already has, a
            // name equal to an existing account, organization 1 twice. Only user 100009 is saved,
            // and the run still counts as a success.
            var clashes = Run("UserManage.UserManageSavePlugIn", "SEC_User", "Save", sql: sql, show: new[] { "SELECT FUSERID FROM T_SEC_USER ORDER BY FUSERID" },
                entities: new[] { User(100006, "孙八", "13800000002"), User(100007, "lisi"), User(100008, "周九", userorg: new[] { Org(1), Org(1) }), User(100009, "吴十") });
            Assert.True(clashes.IsSuccess, clashes.Text);
            Assert.Equal(new[] { "用户【李四】已经设置移动电话【13800000002】，移动电话不能重复，请修改移动电话！", "检测到系统中，存在与当前用户名称“lisi”相同的用户账号！", "检测到保存的数据中存在相同的组织【org1】，请修改后重新保存！" },
                clashes.Result.ValidationErrors.Select(e => e.Message));
            Assert.Equal(new[] { "100002", "100009" }, Rows(clashes, 0));
        }

        [Fact]
        public void UserSaveValidatorRegistersTheUsersWhenTheCloudSyncIsOn()
        {
            // With IsAutoSyncRegUser false no RegisterUser call is made; with it true the saved
            // user is registered as id:name:.
            var result = Run("UserManage.UserManageSavePlugIn", "SEC_User", "Save", sql: new[] { Param(1, "UserRegConfig", "{\"IsAutoSyncRegUser\": false}") },
                entities: new[] { User(100006, "孙八", "13800000006") });
            Assert.DoesNotContain(result.PlatformCalls, c => c.StartsWith("BusinessObjectUsers.RegisterUser"));

            var on = Run("UserManage.UserManageSavePlugIn", "SEC_User", "Save", sql: new[] { Param(1, "UserRegConfig", "{\"IsAutoSyncRegUser\": true}") },
                entities: new[] { User(100006, "孙八", "13800000006") });
            Assert.Contains("BusinessObjectUsers.RegisterUser users=100006:孙八:", on.PlatformCalls);
        }

        /// <summary>
        /// The cloud user list has one administrator; its last entry matches user 100002's account
        /// joined to the suffix.
        /// </summary>
        private static readonly object Weibo = new { weiboUsers = new[] { new { email = "admin@kd.com", admin = true }, new { email = "boss@kd.com", admin = false }, new { email = "lisi@kd.com", admin = false } } };

        private static RunResult Register(string account, string suffix, params object[] entities)
        {
            // The bound cloud account goes in the context and the mail suffix in the EnterpriseMB
            // parameter; the show query reads each user's mailbox fields back.
            return Run("UserManage.UserManageMBRegPlugIn", "SEC_User", "Save", entities: entities, context: new { weiboAccount = account }, cloud: Weibo,
                sql: new[] { Users, Param(1, "EnterpriseMB", "{\"Email\": \"" + suffix + "\"}") },
                show: new[] { "SELECT FUSERID, FMBACCONT, FREGSTATE, FWEIBOUSERID FROM T_SEC_USER ORDER BY FUSERID" });
        }

        [Fact]
        public void MailboxRegistrationCreatesNewAccountsAndClearsTakenOrEmptyOnes()
        {
            // User 100001 has no mailbox account, user 100002's is already in the cloud list, user
            // 100003's is new.
            var result = Register("admin@kd.com", "kd.com",
                new { Id = 100001, Name = "张三", ForbidStatus = "A", MBAccont = "", RegState = true },
                new { Id = 100002, Name = "李四", ForbidStatus = "A", MBAccont = "lisi", RegState = false },
                new { Id = 100003, Name = "王五", ForbidStatus = "A", MBAccont = "wangwu", RegState = false });

            Assert.True(result.IsSuccess, result.Text);
            // Both failing users end with an empty account and state 0; user 100003 keeps its
            // account, is registered and gets 4 in FWEIBOUSERID.
            Assert.Equal(new[] { "100001,,0,", "100002,,0,", "100003,wangwu,1,4" }, Rows(result, 0));
            // Only the taken account yields a message; CreateUser receives the account joined to
            // the suffix.
            Assert.Equal("lisi@kd.com已经在金蝶云之家进行了注册！", Assert.Single(result.Result.OperateResult, r => r.Message != null).Message);
            Assert.Contains("KDWeiboServiceUtils.CreateUser email=wangwu@kd.com name=王五", result.PlatformCalls);
        }

        [Fact]
        public void MailboxRegistrationFailsForANonAdministratorOrWithoutAMailSuffix()
        {
            object entity = new { Id = 100003, Name = "王五", ForbidStatus = "A", MBAccont = "wangwu", RegState = false };
            // A bound account without the admin flag fails the registration and leaves user
            // 100003's row as stored; Skip(2) reads just that row.
            var notAdmin = Register("boss@kd.com", "kd.com", entity);
            Assert.Equal("注册失败！您绑定的云之家帐号[boss@kd.com]不是管理员", Assert.Single(notAdmin.Result.OperateResult, r => r.Message != null).Message);
            Assert.Equal(new[] { "100003,wangwu,0," }, Rows(notAdmin, 0).Skip(2));

            // With no bound account and no suffix the message is the account plus @, and the
            // account is cleared.
            var noSuffix = Register(null, "", entity);
            Assert.Equal("wangwu@注册失败！", Assert.Single(noSuffix.Result.OperateResult, r => r.Message != null).Message);
            Assert.Equal(new[] { "100003,,0," }, Rows(noSuffix, 0).Skip(2));
        }

        [Fact]
        public void ForbidRemovesTheRegisteredUsersAndUnbindsTheirCloudAccounts()
        {
            // The cloud lists users 100001 and 100003 as registered, so of the two forbidden users
            // 100002 is reported as not registered.
            object cloud = new { regUsers = new[] { new { userID = 100001, userName = "张三" }, new { userID = 100003, userName = "王五" } } };
            var result = Run("UserManage.UserManageForbiddenPlugIn", "SEC_User", "Forbid", ids: new[] { 100001, 100002 }, cloud: cloud,
                sql: new[] { Users, Param(1, "UserRegConfig", "{\"IsRegForbiddenUser\": true}") });

            Assert.True(result.IsSuccess, result.Text);
            // With IsRegForbiddenUser on the calls run in this order: remove the registrations,
            // sync the product with the one registered user, clear the user groups, unbind the
            // cloud accounts, log the unbinding.
            Assert.Equal(new[]
            {
                "BusinessObjectUsers.RemoveRegUser tenant= dataCenter=:memory: userIds=100001,100002 notRegistered=100002", "ProductModelContainer.SyncKDProduct regUsers=1",
                "UserService.UpdateUserGroup users=100001:;100002:", "CloudAccountService.BatchUnBindCloudAccount userIds=100001,100002",
                "LogService.WriteLog object=SEC_User operation=禁用用户自动解除绑定 description=解绑成功"
            }, result.PlatformCalls);

            // Without that parameter the run starts straight with the unbinding.
            var keep = Run("UserManage.UserManageForbiddenPlugIn", "SEC_User", "Forbid", ids: new[] { 100001, 100002 }, cloud: cloud, sql: new[] { Users });
            Assert.Equal("CloudAccountService.BatchUnBindCloudAccount userIds=100001,100002", keep.PlatformCalls.First());
        }

        [Fact]
        public void OrganizationUsersGetTheirRolesOnceAndTheLeavingUsersCachesAreCleared()
        {
            // Organization 1 lists users 100001 (roles 10, 11) and 100002 (role 11); user 100003
            // is in organization 1 but not in the list, and user 100001 already holds role 10.
            var result = Run("Organization.OrgUserManageSavePlugIn", "ORG_UserManage", "Save",
                entities: new[] { new { Id = 1, Number = "100", UserOrg = new object[]
                {
                    new { UserId_Id = 100001, UserRoleList = new[] { new { RoleId_Id = 10 }, new { RoleId_Id = 11 } } },
                    new { UserId_Id = 100002, UserRoleList = new[] { new { RoleId_Id = 11 } } }
                } } },
                sql: new[] { Users, Roles, "INSERT INTO T_SEC_USERORG (FENTITYID, FUSERID, FORGID) VALUES (1, 100001, 1), (2, 100003, 1)", "INSERT INTO T_SEC_ROLEUSER (FENTITYID, FROLEID, FUSERID) VALUES (1, 10, 100001)" },
                show: new[] { UserRoles[1] });

            Assert.True(result.IsSuccess, result.Text);
            // Role 10 of user 100001 is not added a second time.
            Assert.Equal(new[] { "10,100001", "11,100001", "11,100002" }, Rows(result, 0));
            // One cache call covers the listed users and the one that left.
            Assert.Equal("PermissionService.ClearUserCache userIds=100001,100002,100003", Assert.Single(result.PlatformCalls));
        }

        [Fact]
        public void PasswordPolicySetsAndClearsTheUsersValidDates()
        {
            // The new policy turns valid dates on for 90 days and modify dates off; the stored one
            // had them the other way round.
            var result = Run("UserManage.PasswordPolicySavePlugIn", "SEC_PasswordPolicy", "Save",
                entities: new[] { new { Id = 1, EnableValid = true, ValidDays = 90, EnableModify = false, ModifyDays = 30 } },
                sql: new[]
                {
                    "INSERT INTO T_SEC_USER (FUSERID, FPWDVALIDDATE, FPWDMODIFYVALIDDATE) VALUES (100001, NULL, '2026-12-31 00:00:00'), (100002, '2999-01-01 00:00:00', NULL)",
                    Param(1, "SEC_PasswordPolicy", "{\"EnableValid\": false, \"ValidDays\": 0, \"EnableModify\": true, \"ModifyDays\": 30}")
                },
                show: new[] { "SELECT FPWDVALIDDATE, FPWDMODIFYVALIDDATE FROM T_SEC_USER ORDER BY FUSERID" });

            Assert.True(result.IsSuccess, result.Text);
            // User 100001 had no valid date and gets today plus 90 days; user 100002 keeps its
            // own. Modify dates are cleared for both.
            Assert.Equal(new[] { DateTime.Today.AddDays(90).ToString("yyyy-MM-dd HH:mm:ss") + ",", "2999-01-01 00:00:00," }, Rows(result, 0));
        }

        [Fact]
        public void AFirstPasswordPolicyOnlySetsWhatItEnables()
        {
            // No policy is stored yet, and only modify dates are enabled, for 7 days.
            var result = Run("UserManage.PasswordPolicySavePlugIn", "SEC_PasswordPolicy", "Save",
                entities: new[] { new { Id = 1, EnableValid = false, ValidDays = 0, EnableModify = true, ModifyDays = 7 } },
                sql: new[] { "INSERT INTO T_SEC_USER (FUSERID, FPWDVALIDDATE) VALUES (100001, '2026-01-01 00:00:00')" },
                show: new[] { "SELECT FPWDVALIDDATE, FPWDMODIFYVALIDDATE FROM T_SEC_USER" });

            // The user's valid date is left alone and its modify date set to today plus 7 days.
            Assert.Equal(new[] { "2026-01-01 00:00:00," + DateTime.Today.AddDays(7).ToString("yyyy-MM-dd HH:mm:ss") }, Rows(result, 0));
        }

        [Fact]
        public void ResetPasswordAsksThePolicyForTheFirstUserOnly()
        {
            // Two users are reset, but only the first reaches SetUserValidDate, with validDate=0
            // and its memo as remark.
            var result = Run("UserManage.ResetPasswordSavePlugIn", "SEC_ResetPassword", "Save",
                entities: new[] { new { Id = 100001, NewPassword = "Reset#1", Memo = "forgotten" }, new { Id = 100002, NewPassword = "x", Memo = "" } });

            Assert.True(result.IsSuccess, result.Text);
            Assert.Equal("INFO PasswordPolicyService.SetUserValidDate userId=100001 password=Reset#1 validDate=0 remark=forgotten", Assert.Single(result.PlatformCalls));
        }

        [Fact]
        public void SimplePassportEncryptsOnlyThirtyTwoCharacterSecrets()
        {
            // The first secret is 32 characters of Base64, the second is not.
            var result = Run("Permission.SimplePassportSavePlugIn", "SEC_SimplePassport", "Save",
                entities: new[] { new { Id = 1, AppId = "oa", FAppSecret = "c2chbGhbNCAbj0Ley6Q2UGToV0BovC==" }, new { Id = 2, AppId = "hr", FAppSecret = "short" } },
                show: new[] { "SELECT FAPPSECRET FROM T_SEC_SIMPLEPASSPORT ORDER BY FID" });

            Assert.True(result.IsSuccess, result.Text);
            byte[] secret = Convert.FromBase64String("c2chbGhbNCAbj0Ley6Q2UGToV0BovC==");
            // The first is stored as the Base64 of AESEncryptor("SimplePassport").Encrypt over the
            // decoded secret bytes; the second is stored as given.
            Assert.Equal(new[] { Convert.ToBase64String(new Kingdee.BOS.Security.AESEncryptor("SimplePassport").Encrypt(secret)), "short" }, Rows(result, 0));
        }

        /// <summary>
        /// Card 1 is bound to user 100001 (status B); cards 2 and 3 are free, with status A and
        /// user 0.
        /// </summary>
        private static readonly string Cards = "INSERT INTO T_SEC_DYNAMICPASSWORD (FID, FSERIALNUMBER, FBINDINGSTATUS, FUSERID) VALUES (1, 'DP1', 'B', 100001), (2, 'DP2', 'A', 0), (3, 'DP3', 'A', 0)";

        [Fact]
        public void CardBindingUnbindsAndBindsTheUsers()
        {
            // Card 1 goes back to A and card 2 to B for user 100002; user 100001 starts with card
            // 1 set.
            var result = Run("SEC.DynamicPasswordBindUserSavePlugIn", "SEC_DynamicPassword", "Save",
                entities: new[] { new { Id = 1, SerialNumber = "DP1", BindingStatus = "A", UserId_Id = 100001 }, new { Id = 2, SerialNumber = "DP2", BindingStatus = "B", UserId_Id = 100002 } },
                sql: new[] { Users, Cards, "UPDATE T_SEC_USER SET FDYNAMICPASSWORDID = 1 WHERE FUSERID = 100001" },
                show: new[] { "SELECT FID, FBINDINGSTATUS, FUSERID FROM T_SEC_DYNAMICPASSWORD ORDER BY FID", "SELECT FUSERID, FDYNAMICPASSWORDID FROM T_SEC_USER ORDER BY FUSERID" });

            Assert.True(result.IsSuccess, result.Text);
            // Freed card 1 gets a null user, not 0, and card 3 is untouched; user 100001's card id
            // becomes 0 and user 100002's becomes 2.
            Assert.Equal(new[] { "1,A,", "2,B,100002", "3,A,0" }, Rows(result, 0));
            Assert.Equal(new[] { "100001,0", "100002,2", "100003," }, Rows(result, 1));
        }

        [Fact]
        public void CardDeleteRefusesTheBoundCards()
        {
            // Bound card 1 gives one validation error keyed by its id and stays; the free cards
            // are deleted and the run succeeds.
            var result = Run("SEC.DynamicPasswordDeletePlugIn", "SEC_DynamicPassword", "Delete", ids: new[] { 1, 2, 3 }, sql: new[] { Cards },
                show: new[] { "SELECT FID FROM T_SEC_DYNAMICPASSWORD" });

            Assert.True(result.IsSuccess, result.Text);
            var error = Assert.Single(result.Result.ValidationErrors);
            Assert.Equal(("1", "卡号为“DP1”的动态密码卡已绑定用户，请先取消绑定！"), (error.BillPKID, error.Message));
            Assert.Equal(new[] { "1" }, Rows(result, 0));
        }

        [Fact]
        public void CardSyncTimeSendsTheFirstCardsPasswordToTheAuthServer()
        {
            var result = Run("SEC.DynamicPasswordSyncTimeSavePlugIn", "SEC_DynamicPassword", "Save", sql: new[] { Cards },
                entities: new[] { new { Id = 2, SerialNumber = "DP2", BindingStatus = "A", Password = "482913" }, new { Id = 3, SerialNumber = "DP3", BindingStatus = "A", Password = "1" } });

            Assert.True(result.IsSuccess, result.Text);
            // Only card 2, the first entity, reaches the auth server with its password.
            Assert.Equal("AuthService.SyncDynamicPasswordTime card=2 serial=DP2 password=482913", Assert.Single(result.PlatformCalls));
        }

        [Theory]
        [InlineData("SEC.DynamicPasswordSyncTimeSavePlugIn", "SEC_DynamicPassword")]
        [InlineData("UserManage.ResetPasswordSavePlugIn", "SEC_ResetPassword")]
        [InlineData("RoleManage.BatchDistributeOrgSave", "SEC_DistributeRole")]
        [InlineData("Organization.OrgUserManageSavePlugIn", "ORG_UserManage")]
        [InlineData("UserManage.UserManageSavePlugIn", "SEC_User")]
        [InlineData("RoleManage.BatchDistributeOrgServicePlugIn", "SEC_BatchDistributeOrg")]
        public void AnEmptySaveIsRefused(string plugin, string form)
        {
            // Each plug-in in the theory must fail on an empty entity array with an
            // ArgumentNullException message carrying the empty-object text.
            var result = Run(plugin, form, "Save", entities: new object[0]);
            Assert.False(result.IsSuccess);
            Assert.Contains(result.Result.Messages, m => m.StartsWith("ArgumentNullException") && m.Contains("对象为空"));
        }

        [Fact]
        public void ShrConfigEnableDraftsTheConfigsAndDisableLeavesThem()
        {
            string[] sql = { "INSERT INTO T_BAS_SHRCONFIG (FID, FNUMBER, FDOCUMENTSTATUS) VALUES (1, 'S1', 'C'), (2, 'S2', 'C')" };
            string[] show = { "SELECT FDOCUMENTSTATUS FROM T_BAS_SHRCONFIG ORDER BY FID" };
            // Enable moves both configs from C to A; disable runs on the same stored rows and
            // leaves them at C.
            var enable = Run("SHR.SHRConfigEnablePlugin", "SHR_Config", "Save", ids: new[] { 1, 2 }, sql: sql, show: show);
            Assert.Equal(new[] { "A", "A" }, Rows(enable, 0));

            var disable = Run("SHR.SHRConfigDisablePlugin", "SHR_Config", "Save", ids: new[] { 1, 2 }, sql: sql, show: show);
            Assert.True(disable.IsSuccess, disable.Text);
            Assert.Equal(new[] { "C", "C" }, Rows(disable, 0));
        }

        [Fact]
        public void RoleSaveMovesTheRoleBetweenTheUsersOrganizations()
        {
            // Role 10 keeps user 100001 (row 1) and adds 100003; role 11 keeps user 100002 (row 3)
            // and adds 100001. User 100002 is dropped from role 10, and user 100003 has no
            // organization row yet.
            var result = Run("RoleManage.Save", "SEC_KDRoles", "Save",
                entities: new[]
                {
                    new { Id = 10, Number = "R10", BelongOrg_Id = 1, Attribute = 1, RoleUser = new object[] { new { Id = 1, UserId_Id = 100001 }, new { UserId_Id = 100003 } } },
                    new { Id = 11, Number = "R11", BelongOrg_Id = 1, Attribute = 2, RoleUser = new object[] { new { Id = 3, UserId_Id = 100002 }, new { UserId_Id = 100001 } } }
                },
                sql: new[]
                {
                    Users, Roles, "INSERT INTO T_SEC_ROLEUSER (FENTITYID, FROLEID, FUSERID) VALUES (1, 10, 100001), (2, 10, 100002), (3, 11, 100002)",
                    "INSERT INTO T_SEC_USERORG (FENTITYID, FUSERID, FORGID) VALUES (1, 100001, 1), (2, 100002, 1)",
                    "INSERT INTO T_SEC_USERROLEMAP (FROLEMAPID, FENTITYID, FROLEID) VALUES (1, 1, 10), (2, 2, 10), (3, 2, 11)"
                },
                show: UserRoles);

            Assert.True(result.IsSuccess, result.Text);
            // Users gain the role in its organization 1, user 100003 getting that organization
            // row; user 100002 loses role 10 there.
            Assert.Equal(new[] { "100001,1,10", "100001,1,11", "100002,1,11", "100003,1,10" }, Rows(result, 0));
            Assert.Equal(new[] { "10,100001", "10,100003", "11,100001", "11,100002" }, Rows(result, 1));
            // Each role's cache is cleared first, role by role; the user dropped from a role gets
            // the last call.
            Assert.Equal(new[] { "PermissionService.ClearRoleCache roleIds=10", "PermissionService.ClearRoleCache roleIds=11" }, result.PlatformCalls.Take(2));
            Assert.Equal("PermissionService.ClearUserCache userIds=100002", result.PlatformCalls.Last());

            // A role with Id 0 comes out as role 13 and is given to user 100003 in organization 1.
            var newRole = Run("RoleManage.Save", "SEC_KDRoles", "Save",
                entities: new[] { new { Id = 0, Number = "R20", BelongOrg_Id = 1, Attribute = 1, RoleUser = new object[] { new { UserId_Id = 100003 } } } },
                sql: new[] { Users, Roles }, show: UserRoles);
            Assert.True(newRole.IsSuccess, newRole.Text);
            Assert.Equal(new[] { "100003,1,13" }, Rows(newRole, 0));
        }

        [Fact]
        public void RoleSaveTakesFromEachRoleOnlyTheUsersRemovedFromIt()
        {
            // Role 10 gets user 100001 and loses 100002; role 11 keeps user 100002 (row 2) and
            // loses 100003.
            var result = Run("RoleManage.Save", "SEC_KDRoles", "Save",
                entities: new[]
                {
                    new { Id = 10, Number = "R10", BelongOrg_Id = 1, Attribute = 1, RoleUser = new object[] { new { UserId_Id = 100001 } } },
                    new { Id = 11, Number = "R11", BelongOrg_Id = 1, Attribute = 1, RoleUser = new object[] { new { Id = 2, UserId_Id = 100002 } } }
                },
                sql: new[]
                {
                    Users, Roles, "INSERT INTO T_SEC_ROLEUSER (FENTITYID, FROLEID, FUSERID) VALUES (1, 10, 100002), (2, 11, 100002), (3, 11, 100003)",
                    "INSERT INTO T_SEC_USERORG (FENTITYID, FUSERID, FORGID) VALUES (1, 100002, 1), (2, 100002, 2), (3, 100003, 1)",
                    "INSERT INTO T_SEC_USERROLEMAP (FROLEMAPID, FENTITYID, FROLEID) VALUES (1, 1, 10), (2, 2, 11), (3, 3, 11)"
                },
                show: UserRoles);

            Assert.True(result.IsSuccess, result.Text);
            // Removed users lose the role in their organizations but keep the organization rows,
            // shown with empty roles; user 100002 keeps role 11 in organization 2.
            Assert.Equal(new[] { "100001,1,10", "100002,1,", "100002,2,11", "100003,1," }, Rows(result, 0));
        }

        [Fact]
        public void BatchDistributeOrgSaveKeepsTheRoleUsersInStep()
        {
            // User 100001 sets organization 1 with roles 10 and 12; user 100002 organizations 1
            // and 2 with roles 10 and 11.
            var result = Run("RoleManage.BatchDistributeOrgSave", "SEC_DistributeRole", "Save",
                entities: new[] { new { Id = 100001, Userorg = new[] { Org(1, 10, 12) } }, new { Id = 100002, Userorg = new[] { Org(1, 10), Org(2, 11) } } },
                sql: new[] { Users, Roles, "INSERT INTO T_SEC_ROLEUSER (FENTITYID, FROLEID, FUSERID) VALUES (1, 10, 100001), (2, 11, 100001), (3, 10, 100002)" },
                show: UserRoles);

            Assert.True(result.IsSuccess, result.Text);
            // Role 11 of user 100001 goes, role 10 of user 100002 is not doubled, and roles 11 and
            // 12 are added.
            Assert.Equal(new[] { "10,100001", "10,100002", "11,100002", "12,100001" }, Rows(result, 1));
            // One cache call per user, in entity order.
            Assert.Equal(new[] { "PermissionService.ClearUserCache userIds=100001", "PermissionService.ClearUserCache userIds=100002" }, result.PlatformCalls);
        }

        [Fact]
        public void BatchDistributeOrgAddsTheOrganizationsToEachRoleOnce()
        {
            // Roles 10 and 11 are each distributed to organizations 1 and 2; role 10 already has
            // record 1 with organizations 1 and 3.
            var result = Job.Run(new
            {
                plugin = Ns + "RoleManage.BatchDistributeOrgServicePlugIn",
                form = "SEC_BatchDistributeOrg",
                entities = new[] { new
                {
                    Id = 1,
                    RoleEntity = new[] { 10, 11 }.Select(r => new { FRoleID_Id = r, FRoleID = new { Id = r } }).ToArray(),
                    OrgEntity = new[] { 1, 2 }.Select(o => new { FOrgID_Id = o, FOrgID = new { Id = o } }).ToArray()
                } },
                sql = new[] { Roles, "INSERT INTO T_SEC_ROLEDISTORG (FID, FROLEID) VALUES (1, 10)", "INSERT INTO T_SEC_ROLEDISTORGENTRY (FENTRYID, FID, FORGID) VALUES (1, 1, 1), (2, 1, 3)" },
                show = new[] { "SELECT D.FID, D.FROLEID, E.FORGID FROM T_SEC_ROLEDISTORG D JOIN T_SEC_ROLEDISTORGENTRY E ON E.FID = D.FID ORDER BY D.FID, E.FORGID" }
            });

            Assert.True(result.IsSuccess, result.Text);
            Assert.Equal(new[] { "BeforeSave", "Save" }, result.Events);
            // Role 10's record gains organization 2 only and keeps 3; role 11 gets new record 2
            // with both organizations.
            Assert.Equal(new[] { "1,10,1", "1,10,2", "1,10,3", "2,11,1", "2,11,2" }, Rows(result, 0));
        }

        [Fact]
        public void TableParametersIfNotExistsAndParameterNamesTranslate()
        {
            using (SqliteConnection connection = new SqliteConnection("Data Source=:memory:"))
            {
                connection.Open();
                Context ctx = new Context(connection);
                DBUtils.Execute(ctx, "CREATE TABLE T (FID INTEGER PRIMARY KEY, FNAME TEXT)");
                string insert = "if not exists (select 1 from [T] a where a.[FID]=1) begin INSERT INTO [T] ([FID],[FNAME]) VALUES (1, N'a') end";
                DBUtils.Execute(ctx, insert);
                // The IF NOT EXISTS ... BEGIN ... END form runs twice but inserts row 1 once.
                DBUtils.Execute(ctx, insert);
                // Parameter names match the SQL's in any letter case: @FID for @FId, @fname for
                // @FName.
                DBUtils.Execute(ctx, "INSERT INTO T (FID, FNAME) VALUES (@FId, @FName)", new List<SqlParam> { new SqlParam("@FID", KDDbType.Int64, 2), new SqlParam("@fname", KDDbType.String, "b") });

                // A udt_inttable parameter read through TABLE(fn_StrSplit(...)) gives one FID row
                // per id; of 2 and 5 only row 2 exists.
                List<SqlParam> ids = new List<SqlParam> { new SqlParam("@IDS", KDDbType.udt_inttable, new long[] { 2, 5 }) };
                Assert.Equal("b", DBUtils.ExecuteScalar(ctx, "SELECT FNAME FROM T WHERE EXISTS (SELECT 1 FROM TABLE(fn_StrSplit(@IDS, ',', 1)) B WHERE B.FID = T.FID)", ids));
                // Row 1 once and row 2: two rows in all.
                Assert.Equal(2L, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(*) FROM T", 0));
                // An IF NOT EXISTS block whose body is not an INSERT is refused with
                // NotSupportedException.
                Assert.Throws<NotSupportedException>(() => DBUtils.Execute(ctx, "if not exists (select 1 from T) begin DELETE FROM T end"));
            }
        }
    }
}
