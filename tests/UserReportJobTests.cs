/*
 * Runs the user reports, the allocated and unallocated base-data queries and the easy report
 * through Job.Run, and checks the result's IsSuccess, Text, ReportHeader and the columns of
 * ReportRows. Each request is an anonymous object naming the plug-in, listing SQL inserts that set
 * up its data, and giving a filter, plus a context or form where needed. The shared insert arrays
 * are joined per test with Data, and Report, Allocation and EasyReport build the request for each
 * family of plug-ins. The last test runs SQL Server–style statements straight through DBUtils on
 * an in-memory SQLite connection, to check how they are translated.
 */
using System.Linq;
using Xunit;

namespace ServicePlugIn.Tests
{
    /// <summary>the reports on users, the queries of allocated and unallocated base data, and the easy report</summary>
    public class UserReportJobTests
    {
        /// <summary>
        /// Report prefixes this to the short plug-in name, so the trailing dot is needed to form a
        /// full type name.
        /// </summary>
        private const string NameSpace = "Kingdee.BOS.App.ServicePlugIn.UserManage.";

        /// <summary>
        /// Three users that the tests rely on: 100001 (Ann) is in use with type 1, primary group 1,
        /// passport P1 and link object 501; 100002 has no name, forbidden status B, no primary
        /// group and passport P2; 100003 is of type 2 with no app group and no passport.
        /// </summary>
        private static readonly string[] Users =
        {
            "INSERT INTO T_SEC_USERGROUP (FID, FNUMBER) VALUES (1, 'G01')",
            "INSERT INTO T_SEC_USERGROUP_L (FID, FLOCALEID, FNAME) VALUES (1, 2052, 'Finance')",
            "INSERT INTO T_SEC_USER (FUSERID, FNAME, FUSERACCOUNT, FFORBIDSTATUS, FAPPGROUP, FPRIMARYGROUP, FUSERTYPE, FKDPASSPORTID, FLINKOBJECT) VALUES "
                + "(100001, 'Ann', 'ann', 'A', 'FIN', 1, '1', 'P1', 501), (100002, NULL, 'bob', 'B', 'SCM', NULL, '1', 'P2', NULL), (100003, 'Sys', 'sys', 'A', NULL, NULL, '2', NULL, NULL)"
        };

        /// <summary>
        /// User-org entries tie users to organizations, and the role map ties entries to roles. Ann
        /// has entry 1 in org 2 with role 11, and entry 2 in org 1 with roles 11 and 10. User
        /// 100002 has entry 3 in org 1 with role 10, and 100003 has entry 4 in org 1 with role 10.
        /// </summary>
        private static readonly string[] OrgsAndRoles =
        {
            "INSERT INTO T_ORG_ORGANIZATIONS (FORGID, FNUMBER) VALUES (1, '100'), (2, '200')",
            "INSERT INTO T_ORG_ORGANIZATIONS_L (FORGID, FLOCALEID, FNAME) VALUES (1, 2052, 'Head office'), (2, 2052, 'Branch')",
            "INSERT INTO T_SEC_ROLE (FROLEID, FNUMBER) VALUES (10, 'R01'), (11, 'R02')",
            "INSERT INTO T_SEC_ROLE_L (FROLEID, FLOCALEID, FNAME) VALUES (10, 2052, 'Accountant'), (11, 2052, 'Cashier')",
            "INSERT INTO T_SEC_USERORG (FENTITYID, FUSERID, FORGID) VALUES (1, 100001, 2), (2, 100001, 1), (3, 100002, 1), (4, 100003, 1)",
            "INSERT INTO T_SEC_USERROLEMAP (FENTITYID, FROLEID) VALUES (1, 11), (2, 11), (2, 10), (3, 10), (4, 10)"
        };

        /// <summary>
        /// Ann has two sessions of 2.5 and 1 hours on one day and one of 3 hours on the next day.
        /// User 100002 has a single 1.25-hour session later in the month, outside the window the
        /// collect test uses.
        /// </summary>
        private static readonly string[] Online =
        {
            "INSERT INTO T_BAS_USERONLINEDETAIL (FUSERID, FDATE, FLOGINTIME, FCONTINUEDURATION, FAPPGROUPS) VALUES (100001, '2026-11-02', '2026-11-02 08:00:00', 2.5, 'FIN'), "
                + "(100001, '2026-11-02', '2026-11-02 14:00:00', 1, 'FIN'), (100001, '2026-11-03', '2026-11-03 09:00:00', 3, 'FIN'), (100002, '2026-11-20', '2026-11-20 10:00:00', 1.25, 'SCM')"
        };

        /// <summary>
        /// A null context becomes an empty object, and the tests that pass no context expect the
        /// administrator's view. The sql array goes through in its given order.
        /// </summary>
        private static PlugInHost.RunResult Report(string plugin, string[] sql, object filter, object context = null)
        {
            return Job.Run(new { plugin = NameSpace + plugin, context = context ?? new { }, sql, filter });
        }

        /// <summary>
        /// Flattens the arrays in argument order, so user rows come before the rows that refer to
        /// them.
        /// </summary>
        private static string[] Data(params string[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }

        [Fact]
        public void UnLoginShowsTheTimeSinceEachUsersLastLogin()
        {
            // Template for a SQLite strftime value relative to the current local time, with
            // seconds set to zero. {0} takes one or more modifiers, so '-3 days', '-5 hours', '-20
            // minutes' yields a login exactly that long ago.
            string login = "strftime('%Y-%m-%d %H:%M:00', 'now', 'localtime', {0})";
            // Ann has two logins, and only the later one, 3 days 5 hours 20 minutes ago, is
            // reported. User 100002 logged in 90 minutes ago. User 100003 has no login record and
            // does not appear.
            var result = Report("UserUnLoginRptServicePlugIn", Data(Users, new[]
            {
                "INSERT INTO T_BAS_USERLOGINRECORD (FID, FUSERID, FDATETIME, FCLIENTTYPE) VALUES "
                    + string.Format("(1, 100001, " + login + ", 'WEB'), ", "'-10 days'")
                    + string.Format("(2, 100001, " + login + ", 'WPF'), ", "'-3 days', '-5 hours', '-20 minutes'")
                    + string.Format("(3, 100002, " + login + ", 'WEB')", "'-90 minutes'")
            }), new { filterString = "FIsForbidden = 'A' OR FAppGroups = 'SCM'" });

            Assert.True(result.IsSuccess, result.Text);
            // the last login of each user, the oldest first; a user without a name shows the account
            Assert.Equal(new[] { "Ann", "bob" }, Job.Column(result.ReportRows, "FUserName"));
            // Elapsed time is shown as days, hours and minutes, so 90 minutes gives 0 days, 1 hour
            // and 30 minutes. Ann's longer gap puts her first.
            Assert.Equal(new[] { "3天 5小时 20分", "0天 1小时 30分" }, Job.Column(result.ReportRows, "FUNLOGINTIME"));
            Assert.Equal(new[] { "WPF", "WEB" }, Job.Column(result.ReportRows, "FCLIENTTYPE"));
            // The primary group shows its number with its locale-2052 name in parentheses, and a
            // user with no group gets an empty string.
            Assert.Equal(new[] { "G01(Finance)", "" }, Job.Column(result.ReportRows, "FPRIMARYGROUP"));

            // Only Users is seeded here, and the failure is expected to come from the unknown
            // field in the filter expression.
            var unknownField = Report("UserUnLoginRptServicePlugIn", Users, new { filterString = "FNoSuchField = 1" });
            Assert.False(unknownField.IsSuccess);
            Assert.Contains("FNoSuchField", unknownField.Text);
        }

        [Fact]
        public void OnlineCollectSumsEachUsersOnlineDaysTimeAndLoginsInThePeriod()
        {
            // Only Ann's sessions fall in the window. Worked through: days = 2, total = 2.5 + 1 +
            // 3 = 6.5, average per day = 6.5 / 2 = 3.25, logins per day = 3 / 2 = 1.5.
            var result = Report("UserOnlineCollectRptServicePlugIn", Data(Users, Online),
                new { customFilter = new { FStartTime = "2026-11-01", FEndTime = "2026-11-10 23:59:59" } });

            Assert.True(result.IsSuccess, result.Text);
            Assert.Equal(new[] { "Ann" }, Job.Column(result.ReportRows, "FUserName"));
            Assert.Equal(new[] { "2" }, Job.Column(result.ReportRows, "FONLINEDAY"));
            Assert.Equal(new[] { "6.5" }, Job.Column(result.ReportRows, "FTOTLEDURATION"));
            Assert.Equal(new[] { "3.25" }, Job.Column(result.ReportRows, "FAVERAGEDURATION"));
            Assert.Equal(new[] { "1.5" }, Job.Column(result.ReportRows, "FAVERAGELOGINCOUNT"));
        }

        [Fact]
        public void OnlineCollectTakesAnUnreadableOrMissingTimeAsNoBound()
        {
            // The unparseable start is treated as no lower bound, and no end is given, so both
            // users' sessions count.
            var unreadable = Report("UserOnlineCollectRptServicePlugIn", Data(Users, Online), new { customFilter = new { FStartTime = "not a date" } });
            Assert.True(unreadable.IsSuccess, unreadable.Text);
            Assert.Equal(new[] { "Ann", "bob" }, Job.Column(unreadable.ReportRows, "FUserName"));

            // No customFilter at all, and the ascending sort on total time puts 100002 (1.25)
            // before Ann (6.5).
            var none = Report("UserOnlineCollectRptServicePlugIn", Data(Users, Online), new { sortString = "FTOTLEDURATION" });
            Assert.Equal(new[] { "bob", "Ann" }, Job.Column(none.ReportRows, "FUserName"));
        }

        [Fact]
        public void ComprehensiveQueryListsTheRolesOfTheUsersInUseInEachOrganization()
        {
            // An empty FOrgId means no organization list, and FUserStatus true is the setting
            // these tests use to keep forbidden users in.
            var result = Report("UserComprehensiveQueryRptServicePlugIn", Data(Users, OrgsAndRoles),
                new { customFilter = new { FOrgId = "", FRoleIdFrom = new { FNumber = "R02" }, FUserStatus = true } });

            Assert.True(result.IsSuccess, result.Text);
            // The header is expected to carry six top-level columns.
            Assert.Equal(6, result.ReportHeader.GetChilds().Count);
            // the role range from R02; the administrator sees every organization; no user of type 2
            Assert.Equal(new[] { "Ann", "Ann" }, Job.Column(result.ReportRows, "FUserId"));
            // Row order between the two organizations is not fixed, so the names are sorted before
            // comparing.
            Assert.Equal(new[] { "Head office", "Branch" }, Job.Column(result.ReportRows, "FOrgName").OrderByDescending(n => n));
            Assert.Equal(new[] { "R02", "R02" }, Job.Column(result.ReportRows, "FRoleNumber"));
        }

        [Fact]
        public void ComprehensiveQueryFiltersByOrganizationRightsStatusAndExpression()
        {
            string plugin = "UserComprehensiveQueryRptServicePlugIn";
            string[] data = Data(Users, OrgsAndRoles);
            // an organization list keeps only the numbers; a forbidden user is left out unless asked for
            var byOrg = Report(plugin, data, new { customFilter = new { FOrgId = "2, 1;DROP", FUserStatus = false }, sortString = "FRoleNumber; DROP" });
            Assert.Equal(new[] { "Ann" }, Job.Column(byOrg.ReportRows, "FUserId"));
            Assert.Equal(new[] { "200" }, Job.Column(byOrg.ReportRows, "FOrgNumber"));

            // a user who is not the administrator sees the organizations he belongs to; one in none sees nothing
            var member = Report(plugin, data, new { customFilter = new { FOrgId = "", FUserStatus = true } }, new { userId = 100002 });
            Assert.Equal(new[] { "100" }, Job.Column(member.ReportRows, "FOrgNumber").Distinct());
            // 100009 has no user-org entry, so the run succeeds with no rows rather than failing.
            var outsider = Report(plugin, data, new { customFilter = new { FOrgId = "", FUserStatus = true } }, new { userId = 100009 });
            Assert.True(outsider.IsSuccess, outsider.Text);
            Assert.Empty(outsider.ReportRows.Rows);

            // A filter carrying a second statement after a semicolon is rejected, and its message
            // says it is not an expression.
            var notAnExpression = Report(plugin, data, new { customFilter = new { FUserStatus = true }, filterString = "1=1; DELETE FROM T_SEC_USER" });
            Assert.False(notAnExpression.IsSuccess);
            Assert.Contains("not an expression", notAnExpression.Text);
        }

        [Fact]
        public void LoginSituationJoinsOnlineTimeAndUsedModulesByUserAndDay()
        {
            // The used-modules rows fall on Ann's first online day and on the day after 100002's
            // session. The filter under 4 hours keeps every day, since the largest per-day sum is
            // 3.5.
            var result = Report("UserLoginSituationRptServicePlugIn", Data(Users, Online, new[]
            {
                "INSERT INTO T_BAS_USERUSEDMODULES (FUSERID, FDATE, FSUBSYS) VALUES (100001, '2026-11-02', 'GL,AR'), (100002, '2026-11-21', 'SAL')"
            }), new { filterString = "FOnlineDuration < 4" });

            Assert.True(result.IsSuccess, result.Text);
            // newest day first; a day with modules and no online time, and one with online time and no modules
            Assert.Equal(new[] { "2026-11-21", "2026-11-20", "2026-11-03", "2026-11-02" }, Job.Column(result.ReportRows, "FDate"));
            // Online time is summed per user and day, so Ann's first day is 2.5 + 1 = 3.5. A day
            // that has only modules shows 0.
            Assert.Equal(new[] { "0", "1.25", "3", "3.5" }, Job.Column(result.ReportRows, "FOnlineDuration"));
            Assert.Equal(new[] { "SAL", "", "", "GL,AR" }, Job.Column(result.ReportRows, "FUsedModules"));

            // The filter opens a parenthesis it never closes, and the run fails with a message
            // containing "unbalanced".
            var unsafeSort = Report("UserLoginSituationRptServicePlugIn", Data(Users, Online), new { sortString = "FDate; DROP TABLE T_SEC_USER", filterString = "(FUserId = 100002" });
            Assert.False(unsafeSort.IsSuccess);
            Assert.Contains("unbalanced", unsafeSort.Text);
        }

        [Fact]
        public void RegisterShowsWhetherEachBusinessUsersPassportIsActivated()
        {
            // Adds user 16394 with only a name, plus activation rows: P1 with an activation date,
            // and P2 with a null date.
            string[] data = Data(Users, new[]
            {
                "INSERT INTO T_SEC_USER (FUSERID, FNAME) VALUES (16394, 'administrator')",
                "INSERT INTO T_SEC_USERPASSPORTACTIVATE (FPASSPORTID, FACTIVATEDATE) VALUES ('P1', '2026-03-15'), ('P2', NULL)"
            });
            var result = Report("UserRegisterRptServicePlugIn", data, new { sortString = "FISREGISTER DESC" });

            Assert.True(result.IsSuccess, result.Text);
            // Only Ann's passport P1 has an activation date, so only she shows 1. P2's null date
            // and 100003's missing passport both give 0, and user 16394 is not listed.
            Assert.Equal(new[] { "100001", "100003", "100002" }, Job.Column(result.ReportRows, "FUSERID"));
            Assert.Equal(new[] { "1", "0", "0" }, Job.Column(result.ReportRows, "FISREGISTER"));

            // a sort on the user id goes first, the other sort keys after it
            var byUser = Report("UserRegisterRptServicePlugIn", data, new { sortString = "FISREGISTER,FUSERID DESC", filterString = "FFORBIDSTATUS = 'A'" });
            Assert.Equal(new[] { "100003", "100001" }, Job.Column(byUser.ReportRows, "FUSERID"));
        }

        [Fact]
        public void RoleGroupJoinsTheRolesAndPostsOfEachUserInEachOrganization()
        {
            // Person 501 is Ann's link object, and her staff rows give two posts, both in org 1.
            var result = Report("UserRoleGroupRptServicePlugIn", Data(Users, OrgsAndRoles, new[]
            {
                "INSERT INTO T_BD_PERSON_L (FPERSONID, FLOCALEID, FNAME) VALUES (501, 2052, 'Ann Lee')",
                "INSERT INTO T_ORG_POST_L (FPOSTID, FLOCALEID, FNAME) VALUES (31, 2052, 'Clerk'), (32, 2052, 'Manager')",
                "INSERT INTO T_BD_STAFF (FPERSONID, FUSEORGID, FPOSTID) VALUES (501, 1, 31), (501, 1, 32)"
            }), new { sortString = "FORGNAME" });

            Assert.True(result.IsSuccess, result.Text);
            // only users in use (not forbidden, type 1)
            Assert.Equal(new[] { "Branch", "Head office" }, Job.Column(result.ReportRows, "FORGNAME"));
            // Names in a joined list come in no fixed order, so each list is split, sorted and
            // joined again before comparing.
            Assert.Equal(new[] { "Cashier", "Accountant,Cashier" }, Job.Column(result.ReportRows, "FROLENAME").Select(r => string.Join(",", r.Split(',').OrderBy(n => n))));
            Assert.Equal(new[] { "", "Clerk,Manager" }, Job.Column(result.ReportRows, "FPOSTNAME").Select(r => string.Join(",", r.Split(',').OrderBy(n => n))));

            // Only Users is seeded here, and the unknown field still makes the run fail.
            var unknownField = Report("UserRoleGroupRptServicePlugIn", Users, new { filterString = "FNoSuchField = 1" });
            Assert.False(unknownField.IsSuccess);
        }

        /// <summary>
        /// A copy keeps its master's FMASTERID and number, with FUSEORGID naming the organization
        /// that holds it. The copies' statuses A, C and B are the ones the allocated test reads
        /// back.
        /// </summary>
        private static readonly string[] Customers =
        {
            "INSERT INTO T_ORG_ORGANIZATIONS (FORGID, FNUMBER) VALUES (1, '100'), (2, '200'), (3, '300')",
            "INSERT INTO T_ORG_ORGANIZATIONS_L (FORGID, FLOCALEID, FNAME) VALUES (1, 2052, 'Head office'), (2, 2052, 'North'), (3, 2052, 'South')",
            // masters 1, 2, 4, 5, 6 of organization 1 (5 not audited, 6 forbidden), 3 of organization 2; copies 11 to 14 in the organizations they are allocated to
            "INSERT INTO T_BD_CUSTOMER (FCUSTID, FMASTERID, FNUMBER, FCREATEORGID, FUSEORGID, FDOCUMENTSTATUS, FFORBIDSTATUS) VALUES (1, 1, 'C001', 1, 1, 'C', 'A'), (2, 2, 'C002', 1, 1, 'C', 'A'), "
                + "(3, 3, 'C003', 2, 2, 'C', 'A'), (4, 4, 'C004', 1, 1, 'C', 'A'), (5, 5, 'C005', 1, 1, 'A', 'A'), (6, 6, 'C006', 1, 1, 'C', 'B'), "
                + "(11, 1, 'C001', 1, 2, 'A', 'A'), (12, 1, 'C001', 1, 3, 'C', 'A'), (13, 2, 'C002', 1, 3, 'B', 'A'), (14, 3, 'C003', 2, 1, 'C', 'A')",
            "INSERT INTO T_BD_CUSTOMER_L (FCUSTID, FLOCALEID, FNAME) VALUES (1, 2052, 'Acme'), (2, 2052, 'Globex'), (3, 2052, 'Initech'), (4, 2052, 'Umbrella'), (5, 2052, 'Hooli'), (6, 2052, 'Stark')"
        };

        /// <summary>
        /// The OpenParameter dictionary carries the form id under the key the plug-in reads,
        /// "formId" or "needAllocatingBD". Every call uses the Customers data and no context.
        /// </summary>
        private static PlugInHost.RunResult Allocation(string plugin, string parameter, string formId, string filterString)
        {
            var openParameter = new System.Collections.Generic.Dictionary<string, object> { { parameter, formId } };
            return Job.Run(new
            {
                plugin = "Kingdee.BOS.App.ServicePlugIn.Organization." + plugin,
                sql = Customers,
                filter = new { customParams = new { OpenParameter = openParameter }, filterString }
            });
        }

        [Fact]
        public void AllocatedListsTheCopiesOfAnOrganizationsBaseDataInOtherOrganizations()
        {
            // Rows are copies 11, 12 and 13, the masters of org 1 held in orgs 2 and 3. Copy 14 is
            // left out because its master was created by org 2.
            var result = Allocation("QueryAllocatedBDRptServicePlugin", "formId", "BD_Customer", " AND FCREATEORGID = 1 & WHERE T0.FUSEORGID IN (2, 3)");

            Assert.True(result.IsSuccess, result.Text);
            Assert.Equal(new[] { "C001", "C001", "C002" }, Job.Column(result.ReportRows, "FNumber"));
            Assert.Equal(new[] { "North", "South", "South" }, Job.Column(result.ReportRows, "FUseOrgId"));
            // the copy's status, by the name of its status item
            Assert.Equal(new[] { "创建", "已审核", "审核中" }, Job.Column(result.ReportRows, "FDOCUMENTSTATUS"));

            // An unknown form id makes the run fail, with the exception type in Text.
            var noForm = Allocation("QueryAllocatedBDRptServicePlugin", "formId", "BD_NoSuchForm", " & ");
            Assert.False(noForm.IsSuccess);
            Assert.Contains("NullReferenceException", noForm.Text);
        }

        [Fact]
        public void UnAllocatedListsTheAuditedMastersNotYetInEachChosenOrganization()
        {
            // The filter string is the list of target organizations. Audited masters of org 1 that
            // are not forbidden are 1, 2 and 4. Master 1 already has copies in both 2 and 3,
            // master 2 only in 3, and master 4 in neither, which gives C002 for North and C004 for
            // North and South.
            var result = Allocation("QueryUnAllocatedBDRptServicePlugin", "needAllocatingBD", "BD_Customer", "2, 3");

            Assert.True(result.IsSuccess, result.Text);
            // The header keys come in exactly this order.
            Assert.Equal(new[] { "FUseOrgId", "FNumber", "FName", "FCreateOrgId" }, result.ReportHeader.GetChilds().Select(h => h.Key));
            Assert.Equal(new[] { "C002", "C004", "C004" }, Job.Column(result.ReportRows, "FNumber"));
            Assert.Equal(new[] { "North", "North", "South" }, Job.Column(result.ReportRows, "FUseOrgId"));
            Assert.Equal(new[] { "Globex", "Umbrella", "Umbrella" }, Job.Column(result.ReportRows, "FName"));
        }

        [Fact]
        public void UnAllocatedOfChosenRecordsFollowsTheControlPoliciesOfTheirType()
        {
            var openParameter = new System.Collections.Generic.Dictionary<string, object> { { "needAllocatingBD", "BD_Customer" } };
            string[] policies =
            {
                "INSERT INTO T_ORG_BDCTRLPOLICY (FPOLICYID, FBASEDATATYPEID, FCREATEORGID) VALUES (1, 'BD_Customer', 1), (2, 'BD_Supplier', 1)",
                "INSERT INTO T_ORG_BDCTRLTORGENTRY (FPOLICYID, FTARGETORGID) VALUES (1, 2), (1, 3), (2, 2)"
            };
            // datas carries the ids of the chosen records. Policy 1 is org 1's customer policy
            // targeting orgs 2 and 3, and policy 2 is for suppliers.
            System.Func<object[], PlugInHost.RunResult> run = datas => Job.Run(new
            {
                plugin = "Kingdee.BOS.App.ServicePlugIn.Organization.QueryUnAllocatedBDRptServicePlugin",
                sql = Data(Customers, policies),
                filter = new { customParams = new { OpenParameter = openParameter, datas }, filterString = "2, 3" }
            });

            // the chosen records 4 and 5 (not audited) where the customer policy of organization 1 sends them
            var chosen = run(new object[] { 4, 5 });
            Assert.True(chosen.IsSuccess, chosen.Text);
            // Record 5 is not audited and is dropped, while record 4 has no copies and goes to
            // both targets of the customer policy.
            Assert.Equal(new[] { "C004", "C004" }, Job.Column(chosen.ReportRows, "FNumber"));
            Assert.Equal(new[] { "North", "South" }, Job.Column(chosen.ReportRows, "FUseOrgId"));

            // none chosen: every audited master of the current organization
            var none = run(new object[0]);
            // The result matches the unallocated test without policies: C002 in North, and C004 in
            // North and South.
            Assert.Equal(new[] { "C002", "C004", "C004" }, Job.Column(none.ReportRows, "FNumber"));
        }

        [Fact]
        public void UnAllocatedWithoutOrganizationsGivesAnEmptyTable()
        {
            // A blank filter leaves no target organizations.
            var result = Allocation("QueryUnAllocatedBDRptServicePlugin", "needAllocatingBD", "BD_Customer", " ");

            Assert.True(result.IsSuccess, result.Text);
            Assert.Empty(result.ReportRows.Rows);
            // The empty table still has a column named FUseOrg.
            Assert.Contains("FUseOrg", result.ReportRows.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
        }

        /// <summary>
        /// SO003 has status A, SO004 has Z, and SO005 falls before the month the summary filter
        /// starts at. The entries carry quantity and amount.
        /// </summary>
        private static readonly string[] SaleOrders =
        {
            "INSERT INTO T_SAL_ORDER (FID, FBILLNO, FDATE, FCUSTOMER, FDOCUMENTSTATUS) VALUES (1, 'SO001', '2026-11-02', 'Acme', 'C'), (2, 'SO002', '2026-11-05', 'Globex', 'C'), "
                + "(3, 'SO003', '2026-11-07', 'Acme', 'A'), (4, 'SO004', '2026-11-08', 'Acme', 'Z'), (5, 'SO005', '2026-10-30', 'Globex', 'C')",
            "INSERT INTO T_SAL_ORDERENTRY (FENTRYID, FID, FMATERIAL, FQTY, FAMOUNT) VALUES (1, 1, 'Bolt', 10, 25.5), (2, 1, 'Nut', 5, 4), (3, 2, 'Bolt', 2, 5.1), "
                + "(4, 3, 'Screw', 7.5, 30), (5, 4, 'Bolt', 100, 255), (6, 5, 'Nut', 1, 0.8)"
        };

        /// <summary>
        /// form names the easy report form to run, and the filter holds only filterString.
        /// </summary>
        private static PlugInHost.RunResult EasyReport(string form, string filterString)
        {
            return Job.Run(new { plugin = "Kingdee.BOS.App.ServicePlugIn.EasyReport.EasyReportDataServicePlugIn", form, sql = SaleOrders, filter = new { filterString } });
        }

        [Fact]
        public void EasyReportSummarySumsTheSourceFormsRowsByItsGroupColumns()
        {
            // The date filter drops SO005, and SO004 (Z) is left out, while SO003 with status A
            // stays.
            var result = EasyReport("ER_SaleOrderSummary", "FDate >= '2026-11-01'");

            Assert.True(result.IsSuccess, result.Text);
            // sorted by the summed amount; a cancelled (Z) order is left out
            Assert.Equal(new[] { "Globex", "Acme" }, Job.Column(result.ReportRows, "FCustomer"));
            // Acme sums entries 1, 2 and 4: quantity 10 + 5 + 7.5 = 22.5 and amount 25.5 + 4 + 30
            // = 59.5. Globex has entry 3 alone. Ascending amount puts Globex (5.1) first.
            Assert.Equal(new[] { "2", "22.5" }, Job.Column(result.ReportRows, "FQty"));
            Assert.Equal(new[] { "5.1", "59.5" }, Job.Column(result.ReportRows, "FAmount"));
            // FBillNo holds the number of entries in each group, not a bill number.
            Assert.Equal(new[] { "1", "3" }, Job.Column(result.ReportRows, "FBillNo"));

            // summed fields alone and no sort fields: one row of totals
            var totals = EasyReport("ER_SaleOrderTotals", "FDate >= '2026-11-01'");
            Assert.True(totals.IsSuccess, totals.Text);
            // The totals are the two groups added together: 22.5 + 2 = 24.5 and 59.5 + 5.1 = 64.6.
            Assert.Equal(new[] { "24.5" }, Job.Column(totals.ReportRows, "FQty"));
            Assert.Equal(new[] { "64.6" }, Job.Column(totals.ReportRows, "FAmount"));
        }

        [Fact]
        public void EasyReportDetailListsEachEntryOnceSortedBySortFields()
        {
            // The quantity filter drops SO004's entry of 100. SO005 stays because no date filter
            // is given.
            var result = EasyReport("ER_SaleOrderDetail", "FQty < 50");

            Assert.True(result.IsSuccess, result.Text);
            // FIDENTITYID is added after the form's own fields.
            Assert.Equal(new[] { "FID", "FBillNo", "FCustomer", "FMaterial", "FQty", "FIDENTITYID" }, result.ReportRows.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { "SO001", "SO001", "SO002", "SO003", "SO005" }, Job.Column(result.ReportRows, "FBillNo"));
            Assert.Equal(new[] { "Bolt", "Nut", "Bolt", "Screw", "Nut" }, Job.Column(result.ReportRows, "FMaterial"));

            // no sort fields: every entry still, numbered once each
            var unsorted = EasyReport("ER_SaleOrderList", "FQty < 50");
            Assert.True(unsorted.IsSuccess, unsorted.Text);
            // Without sort fields, the row order is not fixed, so rows are compared as sorted
            // strings.
            Assert.Equal(new[] { "SO001 Bolt", "SO001 Nut", "SO002 Bolt", "SO003 Screw", "SO005 Nut" },
                unsorted.ReportRows.Rows.Cast<System.Data.DataRow>().Select(r => r["FBillNo"] + " " + r["FMaterial"]).OrderBy(r => r));
            // Each of the five rows gets a distinct number from 1 to 5.
            Assert.Equal(new[] { "1", "2", "3", "4", "5" }, Job.Column(unsorted.ReportRows, "FIDENTITYID").OrderBy(i => i));

            // An unknown field in the filter fails, and the message names it.
            var unknownField = EasyReport("ER_SaleOrderDetail", "FNoSuchField = 1");
            Assert.False(unknownField.IsSuccess);
            Assert.Contains("FNoSuchField", unknownField.Text);
        }

        [Fact]
        public void TranslationKeepsSqlServerMeaningsAndRefusesFormsItDoesNotKnow()
        {
            // The Context wraps the open connection, and scalar returns the first cell of the
            // first table for a statement written in SQL Server syntax.
            using (var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=:memory:"))
            {
                connection.Open();
                var ctx = new Kingdee.BOS.Context(connection);
                System.Func<string, object> scalar = sql => Kingdee.BOS.App.Data.DBUtils.ExecuteDataSet(ctx, sql).Tables[0].Rows[0][0];

                Assert.Equal("b", scalar("SELECT ISNULL(NULL, 'b')"));
                // The count is of minute boundaries crossed, as SQL Server does it: from 10:59 to
                // 12:00 that is 61, even though only 60 minutes and one second pass.
                Assert.Equal(61L, scalar("SELECT DATEDIFF(MINUTE, '2026-01-01 10:59:59', '2026-01-01 12:00:00')"));
                Assert.Equal("1900-01-01 00:00:00", scalar("SELECT to_date('', 'yyyy-mm-dd hh24:mi:ss')"));
                // STUFF has no translation and raises NotSupportedException instead of reaching
                // SQLite.
                Assert.Throws<System.NotSupportedException>(() => scalar("SELECT STUFF('abc', 2, 1, 'x')"));
                // DATEDIFF by DAY is refused, with a message naming that form.
                var byDay = Assert.ThrowsAny<System.Exception>(() => scalar("SELECT DATEDIFF(DAY, GETDATE(), GETDATE())"));
                Assert.Contains("DATEDIFF by DAY", byDay.Message);
            }
        }
    }
}
