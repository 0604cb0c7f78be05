/*
 * Runs user-management and tax-administration service plug-ins through Job.Run and checks what
 * each leaves behind. Each test passes an anonymous job: the plug-in, form and operation, optional
 * seed SQL and entities, and "show" queries. It then reads the returned tables, platform calls,
 * messages and validation errors.
 */
using Xunit;

namespace ServicePlugIn.Tests
{
    public class OperationJobTests
    {
        [Fact]
        public void DeleteRemovesTheRoleRowsOfTheDeletedUsersOnly()
        {
            // Ids 100001 and 100002 are deleted. Three of the four seeded role rows belong to
            // them, and one belongs to 100003. Both queries are expected to return 100003 alone,
            // so role rows of users outside the id list must survive.
            var result = Job.Run(new
            {
                plugin = "Kingdee.BOS.App.ServicePlugIn.UserManage.Delete",
                form = "SEC_User",
                operation = "Delete",
                ids = new[] { 100001, 100002 },
                sql = new[]
                {
                    "INSERT INTO T_SEC_USER (FUSERID, FNAME) VALUES (100001, 'a'), (100002, 'b'), (100003, 'c')",
                    "INSERT INTO T_SEC_ROLEUSER (FENTITYID, FROLEID, FUSERID) VALUES (1, 10, 100001), (2, 11, 100001), (3, 10, 100002), (4, 10, 100003)"
                },
                show = new[] { "SELECT FUSERID FROM T_SEC_ROLEUSER", "SELECT FUSERID FROM T_SEC_USER" }
            });

            Assert.True(result.IsSuccess, result.Text);
            // Show(n) is the table of the n-th "show" query, and Job.Column reads one column of it
            // as strings.
            Assert.Equal(new[] { "100003" }, Job.Column(result.Show(0), "FUSERID"));
            Assert.Equal(new[] { "100003" }, Job.Column(result.Show(1), "FUSERID"));
        }

        [Fact]
        public void ModifyPasswordAsksThePolicyToResetTheValidDateOfTheUser()
        {
            var result = Job.Run(new
            {
                plugin = "Kingdee.BOS.App.ServicePlugIn.UserManage.ModifyPasswordSavePlugIn",
                form = "SEC_ModifyPassword",
                operation = "Save",
                entities = new[] { new { Id = 100001, NewPassword = "N3w-Secret", Memo = "rotation" } }
            });

            Assert.True(result.IsSuccess, result.Text);
            // The single recorded call carries the entity's Id, NewPassword and Memo as userId,
            // password and remark. The valid date is expected as 0.
            Assert.Equal("INFO PasswordPolicyService.SetUserValidDate userId=100001 password=N3w-Secret validDate=0 remark=rotation", Assert.Single(result.PlatformCalls));
        }

        [Fact]
        public void ModifyPasswordRefusesAnEmptySaveAndSkipsAUserWithoutKey()
        {
            // A save with no entities must fail, reporting an ArgumentNullException message.
            var empty = Job.Run(new
            {
                plugin = "Kingdee.BOS.App.ServicePlugIn.UserManage.ModifyPasswordSavePlugIn",
                form = "SEC_ModifyPassword",
                operation = "Save",
                entities = new object[0]
            });
            Assert.False(empty.IsSuccess);
            Assert.Contains(empty.Result.Messages, m => m.StartsWith("ArgumentNullException") && m.Contains("对象为空"));

            // An entity with Id 0 counts as having no key. The save succeeds, but no policy call
            // is made for it.
            var noKey = Job.Run(new
            {
                plugin = "Kingdee.BOS.App.ServicePlugIn.UserManage.ModifyPasswordSavePlugIn",
                form = "SEC_ModifyPassword",
                operation = "Save",
                entities = new[] { new { Id = 0, NewPassword = "x", Memo = "" } }
            });
            Assert.True(noKey.IsSuccess, noKey.Text);
            Assert.Empty(noKey.PlatformCalls);
        }

        [Fact]
        public void StatusConvertRefusesTheEntitiesWithoutOrganizationsAndEnablesTheOthers()
        {
            // statusConvert "A" is the status value to write. Entity 2 has an empty TaxOrgEntry,
            // so it is expected to fail validation, while entity 1 passes.
            var result = Job.Run(new
            {
                plugin = "Kingdee.BOS.App.ServicePlugIn.TaxAdministration.StatusConvert",
                form = "BOS_TaxAdministration",
                operation = "Enable",
                statusConvert = "A",
                sql = new[] { "INSERT INTO T_BAS_TAXADMINISTRATION (FID, FNUMBER, FFORBIDSTATUS) VALUES (1, 'TAX001', 'B'), (2, 'TAX002', 'B'), (3, 'TAX003', 'B')" },
                show = new[] { "SELECT FID || FFORBIDSTATUS S FROM T_BAS_TAXADMINISTRATION ORDER BY FID" },
                entities = new object[]
                {
                    new { Id = 1, Number = "TAX001", TaxOrgEntry = new[] { new { Id = 11, OrgId = 1 }, new { Id = 12, OrgId = 2 } } },
                    new { Id = 2, Number = "TAX002", TaxOrgEntry = new object[0] }
                }
            });

            Assert.True(result.IsSuccess, result.Text);
            // The error ties back to the entity: BillPKID is its Id as text, the title carries its
            // Number, and DisplayToFieldKey points at FNumber.
            var error = Assert.Single(result.Result.ValidationErrors);
            Assert.Equal("2", error.BillPKID);
            Assert.Equal("启用：TAX002", error.Title);
            Assert.Equal("数据范围/组织范围为空，不能启用。", error.Message);
            Assert.Equal("FNumber", error.DisplayToFieldKey);
            Assert.Contains("Enable: 1 of 2 entities done", result.Result.Messages);
            // the status operation writes its value to the entities that passed validation, and to no other row
            Assert.Equal(new[] { "1A", "2B", "3B" }, Job.Column(result.Show(0), "S"));
        }
    }
}
