/*
 * Runs each permission report plug-in through Job.Run on one shared data set and checks the rows
 * it returns. Report builds the job from a plug-in name, the custom filter, optional parameters,
 * the refresh flag, the filter and sort strings, and the context user and locale. Rows then
 * flattens chosen columns of each result row into space-separated strings. Data seeds three users,
 * three organizations and three roles, plus their function, field, system, post and data-rule
 * grants, so each expected row can be traced back to it. The status codes are 0 for Allowed, 1 for
 * Not allowed and 2 for Forbidden, as the enum item names in Data show.
 */
using System.Collections.Generic;
using System.Linq;
using PlugInHost;
using Xunit;

namespace ServicePlugIn.Tests
{
    /// <summary>the permission reports of roles and users, on one set of roles, users, organizations and grants</summary>
    public class PermissionReportJobTests
    {
        /// <summary>
        /// Prefix of each report plug-in's name; the names that start with Rpt. add one more level
        /// to it.
        /// </summary>
        private const string Ns = "Kingdee.BOS.App.ServicePlugIn.Permission.";

        /// <summary>
        /// Item id of the VIEW permission item in Data; the user permission data test also uses it
        /// as a filter value.
        /// </summary>
        private const string View = "6e44119a58cb4a8e86f6c385e14a17ad";

        // Ann (100001) is in organizations 1 and 2, Bob (100002) in 1, Cid (100003) in none; R02 is forbidden,
        // R03 belongs to the forbidden organization 3; HIDDEN is a developer's object (FDEVTYPE 2)
        private static readonly string[] Data =
        {
            "INSERT INTO T_SEC_USER (FUSERID, FNAME, FFORBIDSTATUS) VALUES (100001, 'Ann', 'A'), (100002, 'Bob', 'B'), (100003, 'Cid', 'A')",
            "INSERT INTO T_ORG_ORGANIZATIONS (FORGID, FNUMBER, FFORBIDSTATUS) VALUES (1, '100', 'A'), (2, '200', 'A'), (3, '300', 'B')",
            "INSERT INTO T_ORG_ORGANIZATIONS_L (FORGID, FLOCALEID, FNAME) VALUES (1, 2052, 'Head'), (2, 2052, 'Branch'), (3, 2052, 'Closed')",
            "INSERT INTO T_SEC_ROLE (FROLEID, FNUMBER, FFORBIDSTATUS, FATTRIBUTE, FBELONGORG) VALUES (10, 'R01', 'A', '0', 0), (11, 'R02', 'B', '1', 1), (12, 'R03', 'A', '1', 3)",
            "INSERT INTO T_SEC_ROLE_L (FROLEID, FLOCALEID, FNAME) VALUES (10, 2052, 'Accountant'), (11, 2052, 'Cashier'), (12, 2052, 'Auditor')",
            "INSERT INTO T_SEC_USERORG (FENTITYID, FUSERID, FORGID) VALUES (1, 100001, 1), (2, 100001, 2), (3, 100002, 1)",
            "INSERT INTO T_SEC_USERROLEMAP (FENTITYID, FROLEID) VALUES (1, 10), (1, 11), (2, 10), (3, 11), (3, 12)",
            "INSERT INTO T_META_TOPCLASS VALUES ('TC1')",
            "INSERT INTO T_META_TOPCLASS_L VALUES ('TC1', 2052, 'Basics')",
            "INSERT INTO T_META_SUBSYSTEM VALUES ('SS1', 'SEC', 'TC1'), ('SS2', 'BD', 'TC1')",
            "INSERT INTO T_META_SUBSYSTEM_L VALUES ('SS1', 2052, 'Security'), ('SS2', 2052, 'Base data')",
            "INSERT INTO T_META_OBJECTTYPE (FID, FSUBSYSID, FDEVTYPE) VALUES ('SEC_User', 'SS1', 0), ('BD_Customer', 'SS2', 0), ('HIDDEN', 'SS1', 2)",
            "INSERT INTO V_META_OBJECTTYPE_L VALUES ('SEC_User', 2052, 'User'), ('BD_Customer', 2052, 'Customer'), ('HIDDEN', 2052, 'Hidden')",
            "INSERT INTO T_SEC_PERMISSIONITEM (FITEMID, FNUMBER, FSEQ) VALUES ('" + View + "', 'VIEW', 1), ('EDIT', 'EDIT', 2)",
            "INSERT INTO T_SEC_PERMISSIONITEM_L VALUES ('" + View + "', 2052, 'View'), ('EDIT', 2052, 'Edit')",
            "INSERT INTO T_SEC_FUNCPERMISSION VALUES (1, 10, 'SEC_User'), (2, 11, 'BD_Customer'), (3, 12, 'SEC_User'), (4, 10, 'HIDDEN'), (5, 10, 'BD_Customer')",
            "INSERT INTO T_SEC_FUNCPERMISSIONENTRY VALUES (1, 1, '" + View + "', '0', NULL), (2, 1, 'EDIT', '2', NULL), (3, 2, '" + View + "', '0', 'DR1'), "
                + "(4, 2, 'EDIT', '1', NULL), (5, 3, '" + View + "', '0', NULL), (6, 4, '" + View + "', '0', NULL), (7, 5, '" + View + "', '0', 'DR2')",
            "INSERT INTO T_SEC_DATARULE (FITEMID, FFILTERSTRING) VALUES ('DR1', 'FNUMBER LIKE ''C1%'''), ('DR2', 'FFORBIDSTATUS = ''A''')",
            "INSERT INTO T_SEC_DATARULE_L VALUES ('DR1', 2052, 'C1 customers'), ('DR2', 2052, 'Active customers')",
            "INSERT INTO T_SEC_FIELDPERMISSION VALUES (1, 10, 'SEC_User'), (2, 11, 'BD_Customer')",
            "INSERT INTO T_SEC_FIELDPERMISSIONENTRY VALUES (1, 1, 'FBillHead', 'FName', '0', '2'), (2, 1, 'FBillHead', 'FForbidStatus', '2', '2'), (3, 2, 'FBillHead', 'FNumber', '0', '0')",
            "INSERT INTO T_SEC_SYSPERMISSIONINFO VALUES (1, 10, 'SS1'), (2, 11, 'SS2'), (3, 10, 'SS2')",
            "INSERT INTO T_SEC_SYSPERMISSIONINFOENTRY VALUES (1, 1, 'G1', '0'), (2, 1, 'G2', '2'), (3, 2, 'G1', '1'), (4, 3, 'G1', '0')",
            "INSERT INTO T_META_FORMENUMITEM VALUES ('E1', 'af6f30ae-8ad4-45d5-9fa9-6da06a690e2c', 'G1', 1), ('E2', 'af6f30ae-8ad4-45d5-9fa9-6da06a690e2c', 'G2', 2), "
                + "('S0', 'a1d6b10c-87d4-4fb0-97f8-3fa983f50c44', '0', 0), ('S1', 'a1d6b10c-87d4-4fb0-97f8-3fa983f50c44', '1', 1), ('S2', 'a1d6b10c-87d4-4fb0-97f8-3fa983f50c44', '2', 2)",
            "INSERT INTO T_META_FORMENUMITEM_L VALUES ('E1', 2052, 'Parameters'), ('E2', 2052, 'Closing'), ('S0', 2052, 'Allowed'), ('S1', 2052, 'Not allowed'), ('S2', 2052, 'Forbidden')",
            "INSERT INTO T_SEC_POSTPERMISSION VALUES (1, 10)",
            "INSERT INTO T_SEC_POSTPERMISSIONENTRY VALUES (1, 1, 'SEC_User')",
            "INSERT INTO T_SEC_BDPEMISSRPTCONFIG VALUES ('BD_Customer', 'T_BD_CUSTOMER', 'T_BD_CUSTOMER.FNUMBER, T_BD_CUSTOMER_L.FNAME, FDOCUMENTSTATUS, FFORBIDSTATUS, FCREATEORGID, FUSEORGID, FAPPROVERID, FAPPROVEDATE')",
            "INSERT INTO T_BD_CUSTOMER (FCUSTID, FNUMBER, FDOCUMENTSTATUS, FFORBIDSTATUS, FCREATEORGID, FUSEORGID, FAPPROVERID, FAPPROVEDATE) VALUES (1, 'C100', 'C', 'A', 1, 1, 100002, NULL), (2, 'C101', 'C', 'B', 1, 1, NULL, NULL), (3, 'C200', 'A', 'B', 1, 1, NULL, NULL), (4, 'C300', 'C', 'A', 2, 2, NULL, NULL)",
            "INSERT INTO T_BD_CUSTOMER_L VALUES (1, 2052, 'Alpha'), (2, 2052, 'Beta'), (3, 2052, 'Gamma'), (4, 2052, 'Delta')",
            "INSERT INTO T_SEC_DBDIRECTAUTH VALUES (1, 'BD_Customer', 3)",
            "INSERT INTO T_SEC_DBDIRECTAUTHUSER VALUES (1, 1, 100001)"
        };

        /// <summary>
        /// Open parameter that names User as the parent. From this parent the user reports return
        /// rows without a refresh.
        /// </summary>
        private static readonly object FromUserMenu = new { OpenParameter = new { Parent = "User" } };

        /// <summary>
        /// userId defaults to an id with no T_SEC_USER or T_SEC_USERORG row, which the scope test
        /// treats as the administrator with no organization. moreData is appended after Data, so it
        /// can add rows next to the seeded ones. A null customParams becomes an empty object.
        /// </summary>
        private static RunResult Report(string plugin, object customFilter, object customParams = null, bool isRefresh = false,
            string filterString = "", string sortString = "", long userId = 16394, int lcid = 2052, params string[] moreData)
        {
            return Job.Run(new
            {
                plugin = Ns + plugin,
                context = new { userId, lcid },
                sql = Data.Concat(moreData),
                filter = new { customFilter, customParams = customParams ?? new { }, isRefresh, filterString, sortString }
            });
        }

        /// <summary>
        /// Fails the test with the run's text when the report did not succeed, so an expected empty
        /// array means an empty report and not an error.
        /// </summary>
        private static string[] Rows(RunResult result, params string[] columns)
        {
            Assert.True(result.IsSuccess, result.Text);
            // Joins the values with a space. A NULL field becomes an empty string, so the missing
            // approver of C101 leaves a trailing space in "C101 Beta 1 ".
            return result.ReportRows.Rows.Cast<System.Data.DataRow>().Select(r => string.Join(" ", columns.Select(c => r[c]))).ToArray();
        }

        [Fact]
        public void RolePermissionListsTheGrantsOfRolesInScopeByStateAndRoleState()
        {
            // With state 0 and role state A, only role 10 (R01) is in scope. Its grants are
            // SEC_User VIEW 0 and EDIT 2, HIDDEN VIEW 0 and BD_Customer VIEW 0. EDIT fails the
            // state and HIDDEN is dropped, which leaves two rows, numbered 1 and 2 in FIDENTITYID
            // in the default order.
            var result = Report("RolePermissionRptServicePlugin", new { FPerState = "0", FForbidStatus = "A" });

            // R02 is forbidden, R03 belongs to a forbidden organization, HIDDEN is a developer's object, EDIT of R01 is forbidden
            Assert.Equal(new[] { "R01 BD_Customer VIEW 有权 1", "R01 SEC_User VIEW 有权 2" },
                Rows(result, "FRoleNumber", "FObjectTypeID", "FPermissionItemNumber", "FPermissionStatusName", "FIDENTITYID"));
            // Role state B leaves R02. Of its BD_Customer grants only VIEW has status 0; EDIT has
            // 1.
            Assert.Equal(new[] { "R02 BD_Customer 是" }, Rows(Report("RolePermissionRptServicePlugin", new { FPerState = "0", FForbidStatus = "B" }),
                "FRoleNumber", "FObjectTypeID", "FForbidStatusName"));
        }

        [Fact]
        public void RolePermissionSortsOnlyByItsOwnColumns()
        {
            // User sorts after Customer, so the descending name puts SEC_User first; the
            // BD_Customer rows then go by role number.
            var sorted = Report("RolePermissionRptServicePlugin", new { FPerState = "0" }, sortString: "FObjectTypeName DESC, FRoleNumber");
            Assert.Equal(new[] { "SEC_User R01", "BD_Customer R01", "BD_Customer R02" }, Rows(sorted, "FObjectTypeID", "FRoleNumber"));

            // A sort string that holds more than column names is not applied; the report still
            // succeeds and returns its three rows.
            var unsafeSort = Report("RolePermissionRptServicePlugin", new { FPerState = "0" }, sortString: "FRoleName; DROP TABLE T_SEC_ROLE");
            // the default order: role name, then the object's name
            Assert.Equal(new[] { "R01 BD_Customer", "R01 SEC_User", "R02 BD_Customer" }, Rows(unsafeSort, "FRoleNumber", "FObjectTypeID"));
        }

        /// <summary>
        /// No state filter applies here, so the forbidden R02 is in scope. R01 is public, with
        /// FATTRIBUTE 0 and no organization. R02 belongs to organization 1, and R03 to organization
        /// 3, which is forbidden.
        /// </summary>
        [Fact]
        public void RoleScopeOfAnAdministratorIsThePublicRolesAndThoseOfItsOrganizations()
        {
            // the administrator with no organization of its own: the roles of organizations that are not forbidden
            Assert.Equal(new[] { "R01", "R02" }, Rows(Report("RolePermissionRptServicePlugin", new { }), "FRoleNumber").Distinct());
            // the administrator of organization 3: the public roles and those of organization 3
            Assert.Equal(new[] { "R01", "R03" }, Rows(Report("RolePermissionRptServicePlugin", new { }, moreData: "INSERT INTO T_SEC_USERORG VALUES (9, 16394, 3)"), "FRoleNumber").Distinct());
            // a user who is no administrator sees every role
            Assert.Equal(new[] { "R01", "R02", "R03" }, Rows(Report("RolePermissionRptServicePlugin", new { }, userId: 100001), "FRoleNumber").Distinct().OrderBy(r => r));
        }

        [Fact]
        public void FuncPermissionListsAUsersGrantsInEachOrganization()
        {
            // Ann is in organization 1 through user-org entry 1, with roles 10 and 11, and in
            // organization 2 through entry 2, with role 10. At state 0, role 10 grants User and
            // Customer (HIDDEN is left out), and role 11 grants only Customer because its EDIT has
            // 1. That gives three rows in Head and two in Branch.
            var result = Report("FuncPermissionRptServicePlugin", new { FUserId = "100001", FPerState = "0" }, FromUserMenu);

            Assert.Equal(new[] { "Branch Accountant Customer", "Branch Accountant User", "Head Cashier Customer", "Head Accountant Customer", "Head Accountant User" }
                .OrderBy(r => r), Rows(result, "FOrgName", "FRoleName", "FObjectTypeName").OrderBy(r => r));
            Assert.All(Rows(result, "FUserName", "FPermissionStatusName"), r => Assert.Equal("Ann 有权", r));

            // filterString is applied to the report rows and keeps the two in organization 2.
            var inBranch = Report("FuncPermissionRptServicePlugin", new { FUserId = "100001", FPerState = "0" }, FromUserMenu, filterString: "FOrgID = 2");
            Assert.Equal(new[] { "Branch", "Branch" }, Rows(inBranch, "FOrgName"));
        }

        [Fact]
        public void UserReportsRefuseAUserIdThatIsNoNumberAndShowNothingOutsideTheirMenus()
        {
            // A user id made of a number, a comma and a name is not a number, so the report throws
            // instead of running.
            var notANumber = Report("FuncPermissionRptServicePlugin", new { FUserId = "100001,Ann" }, FromUserMenu);
            Assert.False(notANumber.IsSuccess);
            Assert.Contains("KDException: 参数不对！", notANumber.Result.Messages);
            Assert.False(Report("FieldPermissionRptServicePlugin", new { FUserId = "x" }, FromUserMenu).IsSuccess);

            // From the menu, the function and field reports return no rows without a refresh. With
            // isRefresh the field report gives the same three rows as the test below.
            var fromMenu = new { OpenParameter = new { Parent = "Menu" } };
            Assert.Empty(Rows(Report("FuncPermissionRptServicePlugin", new { FUserId = "100001" }, fromMenu), "FUserName"));
            Assert.Empty(Rows(Report("FieldPermissionRptServicePlugin", new { FUserId = "100001" }, fromMenu), "FUserName"));
            Assert.Equal(3, Rows(Report("FieldPermissionRptServicePlugin", new { FUserId = "100001", FViewPerState = "0" }, fromMenu, isRefresh: true), "FUserName").Length);
        }

        [Fact]
        public void FieldPermissionListsTheFieldsAUserMaySee()
        {
            // At view state 0, the rows are role 10's FName on User (view 0, edit 2) in both of
            // Ann's organizations, and role 11's FNumber on Customer (view 0, edit 0) in Head
            // only. FForbidStatus has view 2 and is left out.
            var result = Report("FieldPermissionRptServicePlugin", new { FUserId = "100001", FViewPerState = "0" }, FromUserMenu);

            Assert.Equal(new[] { "Branch User FName 禁止", "Head Customer FNumber 有权", "Head User FName 禁止" },
                Rows(result, "FOrgName", "FObjectTypeName", "FFieldKey", "FEidtPermissionStatusName"));
        }

        [Fact]
        public void RoleFieldPermissionListsFieldsByEditStateOfRolesInUse()
        {
            // Both of role 10's User field entries have edit state 2, and their view states 2 and
            // 0 give the names in the third column. Role 11's FNumber has edit state 0, and R02 is
            // forbidden in any case.
            var result = Report("RoleFieldPermissionRptServicePlugin", new { FEditPerState = "2", FForbidStatus = "A" });
            Assert.Equal(new[] { "R01 FForbidStatus 禁止", "R01 FName 有权" }, Rows(result, "FRoleNumber", "FFieldKey", "FViewPermissionStatusName"));

            // a quote in a state stays inside its string
            Assert.Empty(Rows(Report("RoleFieldPermissionRptServicePlugin", new { FEditPerState = "2'" }), "FRoleNumber"));
        }

        [Fact]
        public void RoleSysPermissionListsTheGroupsARoleMayUse()
        {
            // At state 0, role 10 has group G1 with 0 in both SS1 and SS2, and G2 with 2 in SS1,
            // which is left out. The group and status names come from the enum items in Data, so
            // G1 shows as Parameters and 0 as Allowed.
            var result = Report("RoleSysPermissionDataRptServicePlugIn", new { FPerState = "0" });
            Assert.Equal(new[] { "R01 SS1 Parameters Allowed", "R01 SS2 Parameters Allowed" },
                Rows(result, "FRoleNumber", "FSUBSYSTEMID", "FPermissionGroupName", "FPermissionStatusName"));
            // Role state B leaves R02, whose only system grant is G1 with 1 in SS2.
            Assert.Equal(new[] { "R02 SS2 Not allowed" }, Rows(Report("RoleSysPermissionDataRptServicePlugIn", new { FForbidStatus = "B" }),
                "FRoleNumber", "FSUBSYSTEMID", "FPermissionStatusName"));
        }

        [Fact]
        public void SysPermissionListsAUsersGroupsOnlyOnRefresh()
        {
            // Ann's roles are 10 and 11 in Head and 10 in Branch. Role 10 allows G1 in SS1 and
            // SS2, while role 11's SS2 grant has 1 and fails state 0. So each organization shows
            // Accountant twice.
            var result = Report("SysPermissionDataRptServicePlugIn", new { FUserId = "100001", FPerState = "0" }, isRefresh: true);
            Assert.Equal(new[] { "Head SS1 Accountant", "Head SS2 Accountant", "Branch SS1 Accountant", "Branch SS2 Accountant" },
                Rows(result, "FOrgName", "FSUBSYSTEMID", "FRoleName"));

            // Without a refresh the report returns no rows.
            Assert.Empty(Rows(Report("SysPermissionDataRptServicePlugIn", new { FUserId = "100001" }), "FUserName"));
        }

        [Fact]
        public void UserPermissionDataShowsDataRulesFieldAndPostSettingsOfAUsersGrants()
        {
            // Every SEC_User item of role 10 shows, whatever its status: View with 0 and Edit with
            // 2, in both Head and Branch. FPOSTSETTINGED is 1 from role 10's post permission entry
            // on SEC_User. FDATARULESETTINGED is 0 because neither entry has a rule.
            var result = Report("UserPermissionDataRptServicePlugin", new { FUSER_Id = 100001, FOBJECTTYPE_Id = "SEC_User" });
            Assert.Equal(new[] { "Ann Branch Accountant View 1 0", "Ann Branch Accountant Edit 1 0", "Ann Head Accountant View 1 0", "Ann Head Accountant Edit 1 0" }.OrderBy(r => r),
                Rows(result, "FUERNAME", "FORGNAME", "FROLENAME", "FITMENAME", "FPOSTSETTINGED", "FDATARULESETTINGED").OrderBy(r => r));

            // Role 11 views customers under DR1 and role 10 under DR2. Ann has both roles in Head
            // and role 10 in Branch, Bob has role 11 in Head, and Cid has no organization.
            // FFIELDSETTINGED is 1 only for role 11, the one role with a field permission on
            // BD_Customer.
            var customers = Report("UserPermissionDataRptServicePlugin", new { FUSER_Id = "Ann", FOBJECTTYPE_Id = "BD_Customer", FITEM_Id = View });
            // no user condition for a user that is no number: Ann's and Bob's grants of view, with their data rules
            Assert.Equal(new[] { "Ann Active customers 0", "Ann Active customers 0", "Ann C1 customers 1", "Bob C1 customers 1" },
                Rows(customers, "FUERNAME", "FDRNAME", "FFIELDSETTINGED").OrderBy(r => r));
        }

        [Fact]
        public void UserOrgFuncPermissionMergesTheRolesOfAUserInAnOrganization()
        {
            // The range covers only organization 1: Ann with roles 10 and 11, Bob with roles 11
            // and 12. Ann's User EDIT is 2 from role 10, so it is forbidden. Her Customer EDIT has
            // only role 11's 1, so it is not allowed. HIDDEN shows here, unlike in the role
            // report.
            var result = Report("UserOrgFuncPermissionRptServicePlugin", new { FOrgRange = "1" });

            // a forbidding role wins, then any granting role
            Assert.Equal(new[] { "Ann BD_Customer VIEW Allowed", "Ann BD_Customer EDIT Not allowed", "Ann HIDDEN VIEW Allowed", "Ann SEC_User VIEW Allowed",
                "Ann SEC_User EDIT Forbidden", "Bob BD_Customer VIEW Allowed", "Bob BD_Customer EDIT Not allowed", "Bob SEC_User VIEW Allowed" },
                Rows(result, "FUserName", "FObjectTypeID", "FPermissionItemNumber", "FPermissionStatusName"));
            // An empty range takes every organization: the eight rows of organization 1 plus the
            // four items that role 10 gives Ann in organization 2.
            Assert.Equal(12, Rows(Report("UserOrgFuncPermissionRptServicePlugin", new { FOrgRange = "" }), "FOrgID").Length);
            // A range with no number in it yields no rows.
            Assert.Empty(Rows(Report("UserOrgFuncPermissionRptServicePlugin", new { FOrgRange = "x" }), "FOrgID"));
        }

        [Fact]
        public void UserOrgFieldPermissionMergesTheFieldPermissionsOfAUsersRolesInAnOrganization()
        {
            // R02 also sets User's FName: Ann's R01 forbids editing it, Bob has R02 alone
            var result = Report("UserOrgFieldPermissionRptServicePlugin", new { FOrgRange = "x,1" }, moreData: new[]
                { "INSERT INTO T_SEC_FIELDPERMISSION VALUES (3, 11, 'SEC_User')", "INSERT INTO T_SEC_FIELDPERMISSIONENTRY VALUES (4, 3, 'FBillHead', 'FName', '1', '0')" });

            // The range "x,1" keeps only organization 1. For Ann's User FName, role 10 has view 0
            // and edit 2, and role 11 has view 1 and edit 0, so view takes the allowing 0 and edit
            // the forbidding 2. Bob has role 11 alone there, since role 12 has no field
            // permissions.
            Assert.Equal(new[] { "Ann Head BD_Customer FNumber Allowed Allowed", "Ann Head SEC_User FForbidStatus Forbidden Forbidden", "Ann Head SEC_User FName Allowed Forbidden",
                "Bob Head BD_Customer FNumber Allowed Allowed", "Bob Head SEC_User FName Not allowed Allowed" },
                Rows(result, "FUserName", "FOrgName", "FObjectTypeID", "FFieldKey", "FViewPermissionStatusName", "FEidtPermissionStatusName"));
        }

        [Fact]
        public void RoleObjectFieldListsEachFieldOfTheObjectsForTheRoles()
        {
            // Lists the fields of both objects for role 10, each as [entity].name(key) with its
            // view status. Every field of each object is listed, not only those with a stored
            // entry, and those without one show 0.
            var result = Report("Rpt.RoleObjectFieldRptServicePlugIn", new { FOBJECTTYPE_Id = "SEC_User,BD_Customer", FROLE = new[] { new { FROLE_Id = 10 } } });

            Assert.Equal(new[] { "BD_Customer [Customer].编码(FNumber) 0", "BD_Customer [Customer].名称(FName) 0", "BD_Customer [Customer].FMasterId(FMasterId) 0",
                "BD_Customer [Customer].创建组织(FCreateOrgId) 0", "BD_Customer [Customer].使用组织(FUseOrgId) 0", "BD_Customer [Customer].Status(FDocumentStatus) 0",
                "BD_Customer [Customer].Forbidden(FForbidStatus) 0", "SEC_User [FBillHead].FName(FName) 0", "SEC_User [FBillHead].FForbidStatus(FForbidStatus) 1",
                "SEC_User [FBillHead].FAppGroup(FAppGroup) 0", "SEC_User [FBillHead].FUserAccount(FUserAccount) 0", "SEC_User [FBillHead].FPhone(FPhone) 0", "SEC_User [FBillHead].FEmail(FEmail) 0",
                "SEC_User [FBillHead].FMBAccont(FMBAccont) 0", "SEC_User [FBillHead].FRegState(FRegState) 0", "SEC_User [FBillHead].FDynamicPassword(FDynamicPassword) 0", "SEC_User [FBillHead].FOrgId(FOrgId) 0",
                "SEC_User [FBillHead].FPassword(FPassword) 0",
                "SEC_User [FOrgEntity].FOrgID(FOrgID) 0", "SEC_User [FRoleEntity].FRoleId(FRoleId) 0" },
                Rows(result, "FOBJECTID", "FFIELDNAME", "FVIEWPERMISSIONSTATUSNAME"));

            // a role with no permission on the object has no rows; without roles the report makes no table
            Assert.Empty(Rows(Report("Rpt.RoleObjectFieldRptServicePlugIn", new { FOBJECTTYPE_Id = "SEC_User", FROLE = new[] { new { FROLE_Id = 11 } } }), "FROLEID"));
            // Without FROLE the report fails instead of returning an empty table.
            Assert.False(Report("Rpt.RoleObjectFieldRptServicePlugIn", new { FOBJECTTYPE_Id = "SEC_User" }).IsSuccess);

            // a user working in English sees the English names
            var english = Report("Rpt.RoleObjectFieldRptServicePlugIn", new { FOBJECTTYPE_Id = "BD_Customer", FROLE = new[] { new { FROLE_Id = 10 } } }, lcid: 1033, moreData: new[]
            {
                "INSERT INTO T_SEC_ROLE_L VALUES (10, 1033, 'Bookkeeper')", "INSERT INTO V_META_OBJECTTYPE_L VALUES ('BD_Customer', 1033, 'Client')",
                "INSERT INTO T_META_SUBSYSTEM_L VALUES ('SS2', 1033, 'Master data')", "INSERT INTO T_META_TOPCLASS_L VALUES ('TC1', 1033, 'Basic')"
            });
            // With locale 1033, the role, object, subsystem and top class names come from the 1033
            // rows that moreData adds.
            Assert.Equal(new[] { "Bookkeeper Client Master data Basic" }, Rows(english, "FROLENAME", "FOBJECTNAME", "FSUBSYSNAME", "FTOPCLASSNAME").Distinct());
        }

        [Fact]
        public void UserObjectFieldMergesTheFieldPermissionsOfAUsersRoles()
        {
            // Ann's roles in Head are 10 and 11. On SEC_User only role 10 has field entries, so
            // FName and FForbidStatus differ from the rest, which show 0 0.
            var result = Report("Rpt.UserObjectFieldRptServicePlugIn", new { FUSER_Id = 100001, FOBJECTTYPE_Id = "SEC_User", FORG_Id = "x,1" });

            Assert.Equal(new[] { "Head FName 0 1", "Head FForbidStatus 1 1", "Head FAppGroup 0 0", "Head FUserAccount 0 0", "Head FPhone 0 0", "Head FEmail 0 0", "Head FMBAccont 0 0",
                "Head FRegState 0 0", "Head FDynamicPassword 0 0", "Head FOrgId 0 0", "Head FPassword 0 0", "Head FOrgID 0 0", "Head FRoleId 0 0" },
                Rows(result, "FORGNAME", "FFIELDKEY", "FVIEWPERMISSIONSTATUSNAME", "FEIDTPERMISSIONSTATUSNAME"));
            // Without FUSER_Id the report fails.
            Assert.False(Report("Rpt.UserObjectFieldRptServicePlugIn", new { FOBJECTTYPE_Id = "SEC_User" }).IsSuccess);

            // R02 forbids viewing the customer's FName; R01's FName and FForbidStatus of User stay out of the customer's rows
            var customer = Report("Rpt.UserObjectFieldRptServicePlugIn", new { FUSER_Id = 100001, FOBJECTTYPE_Id = "BD_Customer", FORG_Id = "1" },
                moreData: "INSERT INTO T_SEC_FIELDPERMISSIONENTRY VALUES (4, 2, 'FBillHead', 'FName', '2', '0')");
            // Only BD_Customer's fields appear, and the entry added to role 11's BD_Customer
            // permission sets FName apart from the others.
            Assert.Equal(new[] { "Head FNumber 0 0", "Head FName 1 0", "Head FMasterId 0 0", "Head FCreateOrgId 0 0", "Head FUseOrgId 0 0", "Head FDocumentStatus 0 0", "Head FForbidStatus 0 0" },
                Rows(customer, "FORGNAME", "FFIELDKEY", "FVIEWPERMISSIONSTATUSNAME", "FEIDTPERMISSIONSTATUSNAME"));
        }

        [Fact]
        public void UserDatabasePermissionListsTheRowsThatDataRulesAndDirectGrantsGiveAUser()
        {
            // In organization 1, Ann holds role 10 with DR2 (FFORBIDSTATUS = 'A') and role 11 with
            // DR1 (FNUMBER LIKE 'C1%'), applied to the customers whose use organization is 1. C100
            // matches both rules and C101 matches DR1. C200 matches neither and comes from the
            // direct grant, whose third column, 3, is its FCUSTID. FPERMMISSIONSOURCE is 1 for a
            // rule and 0 for a direct grant, and the approver name is looked up from FAPPROVERID.
            var result = Report("UserDatabasePermissionRptServicePlugIn", new { FUSERID_Id = 100001, FOBJECTID_Id = "BD_Customer", FUSEORG_Id = 1 });

            // C100 is active (R01's rule), C101 is a C1 customer (R02's rule), C200 is granted directly
            Assert.Equal(new[] { "C100 Alpha 1 Bob", "C101 Beta 1 ", "C200 Gamma 0 " }, Rows(result, "FNUMBER", "FNAME", "FPERMMISSIONSOURCE", "FAPPROVERNAME"));

            // in the branch only R01's rule holds: the active customers of the branch
            var branch = Report("UserDatabasePermissionRptServicePlugIn", new { FUSERID_Id = 100001, FOBJECTID_Id = "BD_Customer", FUSEORG_Id = 2 });
            // C300 is the only active customer used by organization 2. The directly granted C200
            // does not appear; its use organization is 1.
            Assert.Equal(new[] { "C300" }, Rows(branch, "FNUMBER"));

            // Cid may not view customers
            Assert.Empty(Rows(Report("UserDatabasePermissionRptServicePlugIn", new { FUSERID_Id = 100003, FOBJECTID_Id = "BD_Customer" }), "FNUMBER"));
        }

        [Fact]
        public void UserDatabasePermissionReadsAHundredDirectGrantsAsATableOfIds()
        {
            // Adds 120 direct grants to Ann: items 2 to 121, with ids 1001 to 1120 in the third
            // column. None of those ids matches a customer, so Ann holds 121 direct grants and the
            // rows stay the same three as with one.
            var result = Report("UserDatabasePermissionRptServicePlugIn", new { FUSERID_Id = 100001, FOBJECTID_Id = "BD_Customer", FUSEORG_Id = 1 }, moreData: new[]
            {
                "INSERT INTO T_SEC_DBDIRECTAUTH SELECT i + 1, 'BD_Customer', i + 1000 FROM (WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 120) SELECT i FROM n)",
                "INSERT INTO T_SEC_DBDIRECTAUTHUSER SELECT FITEMID, FITEMID, 100001 FROM T_SEC_DBDIRECTAUTH WHERE FITEMID > 1"
            });

            // The extra ids reach no customer; C200 still comes from its direct grant, with source
            // 0.
            Assert.Equal(new[] { "C100 1", "C101 1", "C200 0" }, Rows(result, "FNUMBER", "FPERMMISSIONSOURCE"));
        }

        [Fact]
        public void IsNullBecomesIfNull()
        {
            // SqlTranslator rewrites ISNULL to IFNULL and leaves the rest of the statement as it
            // is.
            Assert.Equal("SELECT IFNULL(FVIEW,'0') FROM T", Kingdee.BOS.App.Data.SqlTranslator.Translate("SELECT ISNULL(FVIEW,'0') FROM T"));
        }
    }
}
