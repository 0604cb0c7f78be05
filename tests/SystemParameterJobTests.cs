/*
 * Saves system parameter entities through the parameter plug-in and checks the order of its events
 * and what lands in T_BAS_SYSPARAMETER.
 */
using Xunit;

namespace ServicePlugIn.Tests
{
    public class SystemParameterJobTests
    {
        /// <summary>
        /// Tests differ only in their entities; the show query reads the saved rows in FID order.
        /// </summary>
        private static object Input(object parameters)
        {
            return new
            {
                plugin = "Kingdee.BOS.App.ServicePlugIn.SystemParameter.SystemParameterServicePlugIn",
                form = "BOS_SystemParameter",
                entities = parameters,
                show = new[] { "SELECT FORGID, FPARAMETERS FROM T_BAS_SYSPARAMETER ORDER BY FID" }
            };
        }

        [Fact]
        public void SystemParameterIsVerifiedThenSaved()
        {
            // Entities for organizations 1 and 100 give two rows.
            var result = Job.Run(Input(new[]
            {
                new { OrgId = 1, ParameterObjId = "BOS_SystemParameter", Parameters = "FEnableLog=1" },
                new { OrgId = 100, ParameterObjId = "BOS_SystemParameter", Parameters = "FEnableLog=0" }
            }));

            Assert.True(result.IsSuccess, result.Text);
            Assert.Equal(new[] { "BeforeVerify", "Verify", "BeforeSave", "AfterSave" }, result.Events);
            Assert.Equal(new[] { "FEnableLog=1", "FEnableLog=0" }, Job.Column(result.Show(0), "FPARAMETERS"));
        }

        [Fact]
        public void SystemParameterThatCannotBeSavedEndsInSaveBillFailedWithNothingWritten()
        {
            // The second entity has no ParameterObjId: the events end in SaveBillFailed instead of
            // AfterSave, and not even the valid first entity is written.
            var result = Job.Run(Input(new object[]
            {
                new { OrgId = 1, ParameterObjId = "BOS_SystemParameter", Parameters = "FEnableLog=1" },
                new { OrgId = 100, Parameters = "no parameter object" }
            }));

            Assert.False(result.IsSuccess);
            Assert.Equal(new[] { "BeforeVerify", "Verify", "BeforeSave", "SaveBillFailed" }, result.Events);
            Assert.Empty(result.Show(0).Rows);
        }
    }
}
