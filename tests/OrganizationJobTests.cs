using System.Linq;
using Xunit;

namespace ServicePlugIn.Tests
{
    /// <summary>organizations, base data control and allocation: the jobs of issue 10 through the host</summary>
    public class OrganizationJobTests
    {
        private const string Org = "Kingdee.BOS.App.ServicePlugIn.Organization.";

        private static string[] Rows(System.Data.DataTable table)
        {
            return table.Rows.Cast<System.Data.DataRow>().Select(r => string.Join("|", r.ItemArray)).ToArray();
        }

        [Fact]
        public void OrganizationSaveMakesAnAccountingOrgItsOwnParentAndClearsTheCaches()
        {
            var result = Job.Run(new
            {
                plugin = Org + "OrganizationServiceSavePlugIn",
                form = "ORG_Organizations",
                operation = "Save",
                entities = new object[]
                {
                    new { Id = 100, Number = "100", AcctOrgType = "1", ParentOrg_Id = 1 },
                    new { Id = 101, Number = "101", AcctOrgType = "0", ParentOrg_Id = 100 }
                },
                show = new[] { "SELECT FORGID, FPARENTID FROM T_ORG_ORGANIZATIONS ORDER BY FORGID" }
            });

            Assert.True(result.IsSuccess, result.Text);
            Assert.Equal(new[] { "100|100", "101|100" }, Rows(result.Show(0)));
            Assert.Equal(new[] { "PermissionService.ClearOrganizationCache orgIds=100", "CacheUtil.ClearCache dbId= region=ORG_Organizations" }, result.PlatformCalls);
        }

        [Fact]
        public void OrganizationSaveRefusesAnEmptySave()
        {
            var result = Job.Run(new { plugin = Org + "OrganizationServiceSavePlugIn", form = "ORG_Organizations", operation = "Save", entities = new object[0] });

            Assert.False(result.IsSuccess);
            Assert.Contains(result.Result.Messages, m => m.StartsWith("ArgumentNullException") && m.Contains("对象为空"));
        }

        [Fact]
        public void OrganizationDeleteDropsTheParametersOfTheDeletedOrgsOnly()
        {
            var result = Job.Run(new
            {
                plugin = Org + "OrganizationServiceDeletePlugIn",
                form = "ORG_Organizations",
                operation = "Delete",
                ids = new[] { 100, 101 },
                sql = new[]
                {
                    "INSERT INTO T_ORG_ORGANIZATIONS (FORGID) VALUES (100), (101), (102)",
                    "INSERT INTO T_BAS_SYSPARAMETER (FID, FORGID, FPARAMETEROBJID) VALUES (1, 100, 'P'), (2, 101, 'P'), (3, 102, 'P')"
                },
                show = new[] { "SELECT FORGID FROM T_BAS_SYSPARAMETER" }
            });

            Assert.True(result.IsSuccess, result.Text);
            Assert.Equal(new[] { "102" }, Rows(result.Show(0)));
        }

        [Fact]
        public void OrganizationAuditMakesTheChosenPolicyTheDefaultOrAddsIt()
        {
            var result = Job.Run(new
            {
                plugin = Org + "OrganizationServiceAuditPlugIn",
                form = "ORG_Organizations",
                operation = "Audit",
                entities = new object[]
                {
                    new { Id = 100, AcctpolicyID = new { Id = 1 } },
                    new { Id = 101, AcctpolicyID = new { Id = 2 } },
                    new { Id = 102 }
                },
                sql = new[] { "INSERT INTO T_FA_ACCTPOLICYORG VALUES (1001, 1, '0', 100, '1'), (1002, 3, '1', 101, '1'), (1003, 1, '1', 102, '1')" },
                show = new[] { "SELECT FACCTPOLICYID, FISDEFAULT, FACCTORGID FROM T_FA_ACCTPOLICYORG ORDER BY FACCTORGID, FACCTPOLICYID" }
            });

            Assert.True(result.IsSuccess, result.Text);
            Assert.Equal(new[] { "1|1|100", "2|1|101", "3|1|101", "1|0|102" }, Rows(result.Show(0)));
        }
    }
}
