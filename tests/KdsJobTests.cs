/*
 * Runs the KDS plug-ins for report item relations, amount units, reports, report schemes and the
 * theme solution default, each through Job.Run with entities or ids, seed SQL and show queries.
 * The asserts check which rows were saved or kept and the messages of the validation errors, which
 * come in entity order. Where a record is in use elsewhere, the seed puts in the referring row so
 * the delete must refuse it.
 */
using System.Linq;
using Xunit;

namespace ServicePlugIn.Tests
{
    /// <summary>the KDS report model: amount units, reports, item relations, report schemes, theme solutions</summary>
    public class KdsJobTests
    {
        private const string Kds = "Kingdee.BOS.App.ServicePlugIn.KDS.";

        [Fact]
        public void ItemRelationSaveRefusesTwoNumbersAndInvalidFormulas()
        {
            // GJ001 is a valid pair, GJ002 has numbers on both sides, GJ003's left side lacks a
            // closing parenthesis, and GJ004's right side uses Sum(1).
            var result = Job.Run(new
            {
                plugin = Kds + "KDSRptItemRelationSavePlugIn",
                form = "KDS_RptItemRelation",
                operation = "Save",
                entities = new[]
                {
                    new { Number = "GJ001", LExpress = "Item(\"1001\")-(Item(\"1002\")*2)", RExpress = "0" },
                    new { Number = "GJ002", LExpress = "100", RExpress = "200" },
                    new { Number = "GJ003", LExpress = "Item(\"1003\"", RExpress = "Item(\"1004\")" },
                    new { Number = "GJ004", LExpress = "Item(\"1005\")", RExpress = "Sum(1)" }
                },
                show = new[] { "SELECT FNUMBER FROM T_KDS_RPTITEMRELATION" }
            });

            // only the valid relation is stored.
            Assert.Equal(new[] { "GJ001" }, Job.Column(result.Show(0), "FNUMBER"));
            string[] messages = result.Result.ValidationErrors.Select(e => e.Message).ToArray();
            Assert.Equal(3, messages.Length);
            Assert.Contains("不能同时为数值", messages[0]);
            // the left-side message ends in a newline and the right-side one does not.
            Assert.Equal("左表达式：Item(\"1003\"不合法\n", messages[1]);
            Assert.Equal("右表达式：Sum(1)不合法", messages[2]);
        }

        [Fact]
        public void ItemRelationDeleteKeepsTheAllocatedRelations()
        {
            var result = Job.Run(new
            {
                plugin = Kds + "KDSRptItemRelationDeletePlugIn",
                form = "KDS_RptItemRelation",
                operation = "Delete",
                ids = new[] { 1, 2, 3 },
                sql = new[]
                {
                    "INSERT INTO T_KDS_RPTITEMRELATION (FRELATIONID, FNUMBER) VALUES (1, 'GJ001'), (2, 'GJ002'), (3, 'GJ003')",
                    "INSERT INTO T_KDS_ITEMRELAALLOCATEENTRY (FENTRYID, FRELATIONID) VALUES (1, 2), (2, 3)"
                },
                show = new[] { "SELECT FNUMBER FROM T_KDS_RPTITEMRELATION" }
            });

            Assert.Equal(new[] { "GJ002", "GJ003" }, Job.Column(result.Show(0), "FNUMBER"));
            // the refusal quotes the relation number in double quotes.
            Assert.Contains("\"GJ002\"", result.Result.ValidationErrors[0].Message);
        }

        [Fact]
        public void AmountUnitDeleteKeepsTheUnitsThatAReportUses()
        {
            var result = Job.Run(new
            {
                plugin = Kds + "KDSAmountUnitDeletePlugIn",
                form = "KDS_AmountUnit",
                operation = "Delete",
                ids = new[] { 1, 2 },
                sql = new[]
                {
                    "INSERT INTO T_BD_AMOUNTUNIT (FID, FNUMBER) VALUES (1, 'YUAN'), (2, 'WANYUAN')",
                    "INSERT INTO T_KDS_RPT (FID, FNUMBER, FCURRUNITID) VALUES (10, 'RPT01', 2)"
                },
                show = new[] { "SELECT FNUMBER FROM T_BD_AMOUNTUNIT" }
            });

            Assert.Equal(new[] { "WANYUAN" }, Job.Column(result.Show(0), "FNUMBER"));
            Assert.Contains("\"WANYUAN\"", Assert.Single(result.Result.ValidationErrors).Message);
        }

        [Fact]
        public void AmountUnitSaveClearsTheAmountUnitCache()
        {
            var result = Job.Run(new
            {
                plugin = Kds + "KDSAmountUnitSavePlugIn",
                form = "KDS_AmountUnit",
                operation = "Save",
                entities = new[] { new { Number = "YUAN" }, new { Number = "QIANYUAN" } },
                show = new[] { "SELECT FNUMBER FROM T_BD_AMOUNTUNIT" }
            });

            Assert.Equal(2, result.Show(0).Rows.Count);
            // one cache clear for the region, for two saved units.
            Assert.Equal("CacheUtil.ClearCache dbId=:memory: region=KDS_AmountUnit", Assert.Single(result.PlatformCalls));
        }

        /// <summary>
        /// report 12 is not in the ids, and item 2 of report 10 is marked shared; only the unshared
        /// items of the named reports change, so items 1 and 3 flip while items 2 and 4 keep their
        /// status.
        /// </summary>
        [Theory]
        [InlineData("KDSRptForbidPlugIn", "Forbid", "A", "B,A,B,A")]
        [InlineData("KDSRptUnforbidPlugIn", "UnForbid", "B", "A,B,A,B")]
        public void ForbidAndUnforbidSetTheStatusOfTheReportsOwnItemData(string plugIn, string operation, string before, string after)
        {
            var result = Job.Run(new
            {
                plugin = Kds + plugIn,
                form = "KDS_Rpt",
                operation = operation,
                ids = new[] { 10, 11 },
                sql = new[]
                {
                    "INSERT INTO T_KDS_RPT (FID, FNUMBER) VALUES (10, 'RPT01'), (11, 'RPT02'), (12, 'RPT03')",
                    string.Format("INSERT INTO T_KDS_RPTITEMDATA (FID, FRPTID, FSHARED, FFORBIDSTATUS) VALUES (1, '10', '0', '{0}'), (2, '10', '1', '{0}'), (3, '11', '0', '{0}'), (4, '12', '0', '{0}')", before)
                },
                show = new[] { "SELECT FFORBIDSTATUS FROM T_KDS_RPTITEMDATA ORDER BY FID" }
            });

            Assert.True(result.IsSuccess, result.Text);
            Assert.Equal(after, string.Join(",", Job.Column(result.Show(0), "FFORBIDSTATUS")));
        }

        [Fact]
        public void SetDefaultThemeMakesItTheOnlyGlobalOneAndDropsTheUsersThemes()
        {
            // theme 1 is the global default before the job; two user parameters hold a current
            // theme and one holds a page size.
            var result = Job.Run(new
            {
                plugin = "Kingdee.BOS.App.ServicePlugIn.MainConsole.ThemeSolutionSetDefaultService",
                form = "BOS_ThemeSolution",
                operation = "SetDefault",
                ids = new[] { 2 },
                sql = new[]
                {
                    "INSERT INTO T_BAS_THEMESOLUTION (FID, FNAME, FISGOBALUSE) VALUES (1, 'Blue', '1'), (2, 'Green', '0')",
                    "INSERT INTO T_BAS_USERPARAMETER (FKEY) VALUES ('1_CurrentKDTheme'), ('2_CurrentKDTheme'), ('1_PageSize')"
                },
                show = new[] { "SELECT FISGOBALUSE FROM T_BAS_THEMESOLUTION ORDER BY FID", "SELECT FKEY FROM T_BAS_USERPARAMETER" }
            });

            // theme 2 becomes the only global theme and theme 1 loses the flag.
            Assert.Equal(new[] { "0", "1" }, Job.Column(result.Show(0), "FISGOBALUSE"));
            // only keys ending in _CurrentKDTheme are dropped.
            Assert.Equal(new[] { "1_PageSize" }, Job.Column(result.Show(1), "FKEY"));
        }

        [Fact]
        public void AutoCreateSchemeSaveRefusesEmptyAndRepeatedRangesAndKeepsTheContext()
        {
            // FA01's rows differ in account policy, FA02 repeats the same sample, currency and
            // policy in rows 1 and 3, and FA03's only row has nothing but its sequence.
            var result = Job.Run(new
            {
                plugin = Kds + "KDSAutoCreateRptSchemeSavePlugIn",
                form = "KDS_AutoCreateRptScheme",
                operation = "Save",
                context = new { userId = 100001 },
                entities = new object[]
                {
                    new { Number = "FA01", RptType = "1", KDS_AutoCreateSchemeEntry = new[] { Row(1, 5, 1, 7), Row(2, 5, 1, 8) } },
                    new { Number = "FA02", RptType = "1", KDS_AutoCreateSchemeEntry = new[] { Row(1, 5, 1, 7), Row(2, 6, 1, 7), Row(3, 5, 1, 7) } },
                    new { Number = "FA03", RptType = "0", KDS_AutoCreateSchemeEntry = new object[] { new { Seq = 1 } } }
                },
                show = new[]
                {
                    "SELECT FNUMBER, CAST(FCONTEXT AS TEXT) AS FCONTEXT FROM T_KDS_AUTOCREATESCHEME",
                    "SELECT FSEQ FROM T_KDS_AUTOCREATESCHEMEENTRY ORDER BY FENTRYID"
                }
            });

            Assert.Equal(new[] { "FA01" }, Job.Column(result.Show(0), "FNUMBER"));
            // the context user id is stored with the saved scheme.
            Assert.Contains("\"UserId\":100001", Job.Column(result.Show(0), "FCONTEXT")[0]);
            // the two entry rows stored are FA01's.
            Assert.Equal(new[] { "1", "2" }, Job.Column(result.Show(1), "FSEQ"));
            Assert.Equal(2, result.Result.ValidationErrors.Count);
            Assert.Contains("第1、3行", result.Result.ValidationErrors[0].Message);
            Assert.Contains("未录入任何数据", result.Result.ValidationErrors[1].Message);
        }

        /// <summary>
        /// sample and currency go in both as a nested Id and a flat _Id, the account policy only as
        /// a flat _Id.
        /// </summary>
        private static object Row(int seq, long sampleId, long currencyId, long acctPolicyId)
        {
            return new
            {
                Seq = seq,
                SampleId = new { Id = sampleId },
                SampleId_Id = sampleId,
                CurrencyId = new { Id = currencyId },
                CurrencyId_Id = currencyId,
                AcctPolicyId_Id = acctPolicyId
            };
        }
    }
}
