/*
 * Runs each detection report plug-in over one shared set of rows for tasks 7 and 8, passing the
 * task through the filter's OpenParameter, and checks the rows and header the report returns.
 * Every report reads task 7, so the task-8 rows must never show up. DetectionDetailRpt is run once
 * per report id and must read the same rows as the report that id names.
 */
using Xunit;

namespace ServicePlugIn.Tests
{
    /// <summary>the data center's detection reports: each reads the rows of one task from its table</summary>
    public class DetectionReportJobTests
    {
        /// <summary>
        /// inserted without column lists, so each row follows the column order of its table; the
        /// task id is the second value in the four SQL tables and the first in the index and disk
        /// tables.
        /// </summary>
        private static readonly string[] DetectionData =
        {
            "INSERT INTO T_BAS_SQLAVGCPUTIME VALUES (2, 7, 1500000, 750000, 2, 'avg b'), (1, 7, 3000000, 1000000, 3, 'avg a'), (3, 8, 1, 1, 1, 'other task')",
            "INSERT INTO T_BAS_SQLTOTALCPUTIME VALUES (1, 7, 4500000, 1500000, 3, 'total a'), (2, 8, 1, 1, 1, 'other task')",
            "INSERT INTO T_BAS_SQLAVGIOSTATUS VALUES (2, 7, 10, 5, 3, 100, 50, 4, 'io b'), (1, 7, 1, 1, 0, 7, 8, 9, 'io a'), (3, 8, 0, 0, 0, 0, 0, 0, 'other task')",
            "INSERT INTO T_BAS_SQLIOSTATUS VALUES (1, 7, 20, 2, 1, 200, 20, 10, 'total io'), (2, 8, 0, 0, 0, 0, 0, 0, 'other task')",
            "INSERT INTO T_BAS_TABLEINDEXPERCENT VALUES (7, 'T_B', 'IDX_B', 12.345), (7, 'T_A', 'IDX_A2', 80), (7, 'T_A', 'IDX_A1', 99.999), (8, 'T_C', 'IDX_C', 1)",
            "INSERT INTO T_BAS_TABLEDISKSPACEUSING VALUES (7, 'T_SMALL', 10, 64, 16, 16, 32, 1.6), (7, 'T_BIG', 9000, 20480, 15000, 5000, 480, 1.67), (8, 'T_OTHER', 1, 99999, 1, 1, 1, 1)"
        };

        /// <summary>
        /// no form or operation is given; the task and report id reach the plug-in only through
        /// customParams.
        /// </summary>
        private static PlugInHost.RunResult Report(string plugIn, object openParameter)
        {
            return Job.Run(new
            {
                plugin = "Kingdee.BOS.App.ServicePlugIn." + plugIn,
                sql = DetectionData,
                filter = new { customParams = new { OpenParameter = openParameter } }
            });
        }

        [Fact]
        public void SqlAvgCPUTimeReportGivesSecondsOfTheTaskInItsOrder()
        {
            // both task-7 rows come back, "avg a" first although it was inserted second.
            var result = Report("SqlAvgCPUTimeReport", new { FTaskID = 7 });

            Assert.True(result.IsSuccess, result.Text);
            Assert.Equal(new[] { "avg a", "avg b" }, Job.Column(result.ReportRows, "FSTATEMENTTEXT"));
            // 3000000 becomes 3 and 1500000 becomes 1.5: the stored times are divided by
            // 1,000,000.
            Assert.Equal(new[] { "3", "1.5" }, Job.Column(result.ReportRows, "FTOTALCPUTIME"));
            Assert.Equal(new[] { "1", "0.75" }, Job.Column(result.ReportRows, "FAVGCPUTIME"));
        }

        [Fact]
        public void SqlTotalCPUTimeReportReadsTheTotalTable()
        {
            var result = Report("SqlTotalCPUTimeReport", new { FTaskID = 7 });

            Assert.Equal(new[] { "total a" }, Job.Column(result.ReportRows, "FSTATEMENTTEXT"));
            Assert.Equal(new[] { "4.5" }, Job.Column(result.ReportRows, "FTOTALCPUTIME"));
        }

        [Fact]
        public void SqlIOStatsReportAddsLogicalReadsAndWrites()
        {
            var result = Report("SqlIOStatsReport", new { FTaskID = 7 });

            Assert.Equal(new[] { "io a", "io b" }, Job.Column(result.ReportRows, "FSQLTEXT"));
            // the third and fourth values are added: 1 + 1 = 2 for "io a" and 10 + 5 = 15 for "io
            // b".
            Assert.Equal(new[] { "2", "15" }, Job.Column(result.ReportRows, "FAVGLOGICALS"));
            Assert.Equal(6, result.ReportHeader.GetChilds().Count);
        }

        [Fact]
        public void SqlTotalIOStatsReportReadsTheTotalTable()
        {
            var result = Report("SqlTotalIOStatsReport", new { FTaskID = 7 });

            Assert.Equal(new[] { "total io" }, Job.Column(result.ReportRows, "FSQLTEXT"));
            // 20 + 2 = 22 from the single task-7 row of the total table.
            Assert.Equal(new[] { "22" }, Job.Column(result.ReportRows, "FAVGLOGICALS"));
        }

        [Fact]
        public void TableIndexPercentReportRanksByTableThenIndexWithTwoDecimals()
        {
            var result = Report("TableIndexPercentReport", new { FTaskID = 7 });

            // sorted by table, then index: both T_A indexes come before T_B.
            Assert.Equal(new[] { "IDX_A1", "IDX_A2", "IDX_B" }, Job.Column(result.ReportRows, "FINDEXNAME"));
            // percents are rounded to two decimals: 99.999 gives 100 and 12.345 gives 12.35.
            Assert.Equal(new[] { "100", "80", "12.35" }, Job.Column(result.ReportRows, "FPERCENT"));
        }

        [Fact]
        public void TableDiskSpaceUsingRanksTablesByReservedSpace()
        {
            var result = Report("TableDiskSpaceUsing", new { FTaskID = 7 });

            // T_BIG comes first because its reserved space of 20480 is larger than 64.
            Assert.Equal(new[] { "T_BIG", "T_SMALL" }, Job.Column(result.ReportRows, "FNAMEINFO"));
            Assert.Equal(new[] { "20480", "64" }, Job.Column(result.ReportRows, "FRESERVED"));
            Assert.Equal(7, result.ReportHeader.GetChilds().Count);
        }

        [Theory]
        [InlineData("MC_AvgCPUTimeRpt", "FSTATEMENTTEXT", "avg a")]
        [InlineData("MC_SQLTotalCPUTimeRpt", "FSTATEMENTTEXT", "total a")]
        [InlineData("MC_AvgIOStats", "FSQLTEXT", "io a")]
        [InlineData("MC_SQLTotalStatusRpt", "FSQLTEXT", "total io")]
        public void DetectionDetailRptReadsTheReportThatFRptIdNames(string rptId, string textColumn, string firstText)
        {
            // FRptId picks the report whose rows and header are returned.
            var result = Report("DetectionDetailRpt", new { FTaskID = 7, FRptId = rptId });

            Assert.True(result.IsSuccess, result.Text);
            Assert.Equal(firstText, Job.Column(result.ReportRows, textColumn)[0]);
            // the text column sits at header index 5 in the IO reports and 3 in the CPU reports.
            Assert.Equal(textColumn, result.ReportHeader.GetChilds()[textColumn == "FSQLTEXT" ? 5 : 3].Key);
        }

        [Fact]
        public void DetectionReportWithoutTaskBuildsNoTable()
        {
            // FRptId alone gives no task, so no table is built and the report fails with a "no
            // such table" message instead of returning empty rows.
            var result = Report("SqlAvgCPUTimeReport", new { FRptId = "MC_AvgCPUTimeRpt" });

            Assert.False(result.IsSuccess);
            Assert.Contains(result.Result.Messages, m => m.Contains("no such table"));
        }
    }
}
