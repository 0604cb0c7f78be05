/*
 * Runs the organization-role report plug-in on one data set of two users, two organizations and
 * two roles, checking the header columns, the rows, and how the custom filter, filter string and
 * sort string shape them. OrgRoleInput puts the multi-organization switch in the context and the
 * three filter parts in the filter; every test reuses the same setup SQL.
 */
using System.Linq;
using Xunit;

namespace ServicePlugIn.Tests
{
    public class ReportJobTests
    {
        /// <summary>
        /// User 100001 (status A) holds R02 in organization 200 and both roles in organization 100;
        /// user 100002 (status B) holds R01 in organization 100.
        /// </summary>
        private static readonly string[] OrgRoleData =
        {
            "INSERT INTO T_SEC_USER (FUSERID, FNAME, FFORBIDSTATUS) VALUES (100001, 'Ann', 'A'), (100002, 'Bob', 'B')",
            "INSERT INTO T_ORG_ORGANIZATIONS (FORGID, FNUMBER) VALUES (1, '100'), (2, '200')",
            "INSERT INTO T_ORG_ORGANIZATIONS_L (FORGID, FLOCALEID, FNAME) VALUES (1, 2052, 'Head office'), (2, 2052, 'Branch')",
            "INSERT INTO T_SEC_ROLE (FROLEID, FNUMBER) VALUES (10, 'R01'), (11, 'R02')",
            "INSERT INTO T_SEC_ROLE_L (FROLEID, FLOCALEID, FNAME) VALUES (10, 2052, 'Accountant'), (11, 2052, 'Cashier')",
            "INSERT INTO T_SEC_USERORG (FENTITYID, FUSERID, FORGID) VALUES (1, 100001, 2), (2, 100001, 1), (3, 100002, 1)",
            "INSERT INTO T_SEC_USERROLEMAP (FENTITYID, FROLEID) VALUES (1, 11), (2, 11), (2, 10), (3, 10)"
        };

        private static object OrgRoleInput(bool isMultiOrg, object customFilter, string sortString = "", string filterString = "")
        {
            return new
            {
                plugin = "Kingdee.BOS.App.ServicePlugIn.UserManage.MyOrgRoleRptServicePlugIn",
                context = new { isMultiOrg },
                sql = OrgRoleData,
                filter = new { customFilter, sortString, filterString }
            };
        }

        [Fact]
        public void MyOrgRoleListsTheRolesOfEachUserInEachOrganization()
        {
            // FUserStatus false leaves out user 100002, whose status is B; a null FOrgId sets no
            // organization limit.
            var result = Job.Run(OrgRoleInput(true, new { FOrgId = (string)null, FUserStatus = false }));

            Assert.True(result.IsSuccess, result.Text);
            Assert.Equal(new[] { "FUserName", "FOrgNumber", "FOrgName", "FRoleNumber", "FRoleName" }, result.ReportHeader.GetChilds().Select(h => h.Key));
            // only the users in use, by user, organization and role
            Assert.Equal(new[] { "100", "100", "200" }, Job.Column(result.ReportRows, "FOrgNumber"));
            Assert.Equal(new[] { "R01", "R02", "R02" }, Job.Column(result.ReportRows, "FRoleNumber"));
            Assert.Equal(new[] { "Ann", "Ann", "Ann" }, Job.Column(result.ReportRows, "FUserName"));
            // FIDENTITYID numbers the rows from 1 in output order.
            Assert.Equal(new[] { "1", "2", "3" }, Job.Column(result.ReportRows, "FIDENTITYID"));
        }

        [Fact]
        public void MyOrgRoleHasNoOrganizationColumnsInASingleOrganization()
        {
            // With FUserStatus true user 100002 is listed as well, giving four rows.
            var result = Job.Run(OrgRoleInput(false, new { FUserStatus = true }));

            Assert.Equal(new[] { "FUserName", "FRoleNumber", "FRoleName" }, result.ReportHeader.GetChilds().Select(h => h.Key));
            Assert.Equal(new[] { "Ann", "Ann", "Ann", "Bob" }, Job.Column(result.ReportRows, "FUserName"));
        }

        [Fact]
        public void MyOrgRoleFiltersByOrganizationRoleRangeFilterStringAndSort()
        {
            // R01 to R01 keeps role 10 only; both users hold it in organization 100, and the
            // descending sort puts user 100002 first.
            var byOrgAndRole = Job.Run(OrgRoleInput(true,
                new { FOrgId = "1, 2;DELETE", FRoleIdFrom = new { FNumber = "R01" }, FRoleIdTo = new { FNumber = "R01" }, FUserStatus = true },
                sortString: "FUserName DESC"));
            Assert.True(byOrgAndRole.IsSuccess, byOrgAndRole.Text);
            // "2;DELETE" is no organization id: organization 1 only
            Assert.Equal(new[] { "Bob", "Ann" }, Job.Column(byOrgAndRole.ReportRows, "FUserName"));
            Assert.Equal(new[] { "R01", "R01" }, Job.Column(byOrgAndRole.ReportRows, "FRoleNumber"));

            // A sort string with a second statement still returns rows, and the filter string
            // limits them to user 100002.
            var unsafeSort = Job.Run(OrgRoleInput(true, new { FUserStatus = true }, sortString: "FUserName; DROP TABLE T_SEC_USER", filterString: "FUserId = 100002"));
            Assert.True(unsafeSort.IsSuccess, unsafeSort.Text);
            Assert.Equal(new[] { "Bob" }, Job.Column(unsafeSort.ReportRows, "FUserName"));

            // A filter string carrying a second statement makes the run fail.
            var notAnExpression = Job.Run(OrgRoleInput(true, new { FUserStatus = true }, filterString: "1=1; DELETE FROM T_SEC_USER"));
            Assert.False(notAnExpression.IsSuccess);
        }
    }
}
