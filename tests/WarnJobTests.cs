/*
 * Tests for the warn service plug-ins and the message setting plug-in. Each test passes an
 * anonymous spec to Job.Run: the plug-in's full type name, plus as needed the form, operation,
 * context, ids, seed SQL, cycle fields and `show` queries. It then checks the result's platform
 * calls, validation errors, messages, report rows or queried tables. Most warn tests share the
 * WarnObjects seed rows.
 */
using System;
using System.Linq;
using Xunit;

namespace ServicePlugIn.Tests
{
    /// <summary>warn plug-ins, warn objects and plans, the warn cycle, and message settings</summary>
    public class WarnJobTests
    {
        /// <summary>
        /// Namespace prefix joined to a class name to build each warn plug-in's full type name.
        /// </summary>
        private const string Warn = "Kingdee.BOS.App.ServicePlugIn.Warn.";

        /// <summary>
        /// Three warn objects from two suppliers. WO_Stock lists message plug-ins 11 and 12 (the
        /// doubled quote is SQL escaping, so the field reads 11, '12') and app plug-in 13.
        /// WO_Credit has no plug-ins, and WO_Price belongs to supplier OTHER rather than ACME.
        /// </summary>
        private static readonly string[] WarnObjects =
        {
            "INSERT INTO T_BAS_WARNOBJECT (FID, FNUMBER, FNAME, FDATASOURCEID, FMSGPLUGINID, FAPPPLUGINID, FSUPPLIERNAME) VALUES (1, 'WO_Stock', 'Stock', 'STK_Inventory', '11, ''12''', '13', 'ACME'), (2, 'WO_Credit', 'Credit', 'BD_Customer', '', '', 'ACME'), (3, 'WO_Price', 'Price', '', '', '', 'OTHER')",
            "INSERT INTO T_BAS_WARNOBJREGPLUGIN (FID, FSEQ, FPLUGINNAME, FISENABLE) VALUES (11, 1, 'Acme.StockMsg', 'true'), (12, 2, 'Acme.StockMail', 'false'), (13, 1, 'Acme.StockApp', 'true')",
            "INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPESUBID, FPACKAGEID, FSUPPLIERNAME) VALUES ('WO_Stock', 1300, 'PKG1', 'ACME'), ('WO_Credit', 1300, 'PKG1', 'ACME'), ('WO_Price', 1300, 'PKG2', 'OTHER')"
        };

        [Fact]
        public void WarnObjectAuditRebuildsTheWarnFormWithTheRegisteredPlugIns()
        {
            // Only warn object 1 (WO_Stock) is audited, under the ACME developer context.
            var result = Job.Run(new
            {
                plugin = Warn + "WarnObjectAuditServicePlugIn",
                form = "BAS_WarnObject",
                operation = "Audit",
                context = new { isv = "ACME" },
                ids = new[] { 1 },
                sql = WarnObjects
            });

            Assert.True(result.IsSuccess, result.Text);
            // The form is deleted and then saved, in that order. Both message plug-ins appear, in
            // FSEQ order, with disabled plug-in 12 tagged (off). The app plug-in comes from
            // FAPPPLUGINID 13, and no edit plug-ins are registered.
            Assert.Equal(new[]
            {
                "MetaDataService.DeleteWarnObject id=WO_Stock isv=ACME",
                "MetaDataService.Save WarnForm id=WO_Stock dataSource=STK_Inventory subsys= conditionForm= msgPlugins=[Acme.StockMsg#1,Acme.StockMail#2(off)] appPlugins=[Acme.StockApp#1] editPlugins=[] isv=ACME"
            }, result.PlatformCalls);
        }

        [Fact]
        public void WarnObjectForbidRefusesObjectsInUseOrOfAnotherDeveloper()
        {
            // Seeds two warn solutions that use WO_Credit, then lists T_META_OBJECTTYPE after
            // forbidding objects 1 to 3.
            var result = Job.Run(new
            {
                plugin = Warn + "WarnObjectForbidServicePlugIn",
                form = "BAS_WarnObject",
                operation = "Forbid",
                context = new { isv = "ACME" },
                ids = new[] { 1, 2, 3 },
                sql = WarnObjects.Concat(new[] { "INSERT INTO T_BAS_WARNSOLUTION (FID, FBILLNO, FWARNOBJECT) VALUES (1, 'WS001', 'WO_Credit'), (2, 'WS002', 'WO_Credit')" }).ToArray(),
                show = new[] { "SELECT FID FROM T_META_OBJECTTYPE ORDER BY FID" }
            });

            // Only WO_Stock is removed. WO_Credit is still used by WS001 and WS002, and WO_Price
            // belongs to OTHER while the caller is ACME.
            Assert.Equal(new[] { "WO_Credit", "WO_Price" }, Job.Column(result.Show(0), "FID"));
            // One error per refused object, in id order: first the solutions referencing
            // WO_Credit, then the developer mismatch on WO_Price.
            Assert.Equal(2, result.Result.ValidationErrors.Count);
            Assert.Contains("（WS001、WS002）引用", result.Result.ValidationErrors[0].Message);
            Assert.Contains("您不是监控对象（WO_Price）的开发商", result.Result.ValidationErrors[1].Message);
        }

        [Fact]
        public void RealTimeWarnAuditRestartsTheMessageCenterSchedule()
        {
            var result = Job.Run(new
            {
                plugin = Warn + "RTWarnAuditServicePlugIn",
                form = "BAS_WarnSolution",
                operation = "Audit",
                ids = new[] { 1, 2 },
                sql = new[] { "INSERT INTO T_BAS_WARNSOLUTION (FID, FBILLNO) VALUES (1, 'WS001'), (2, 'WS002')" }
            });

            // Two solutions are audited, yet exactly one schedule status call is expected.
            Assert.Equal("MessageSetService.SetMsgCenterScheduleStatus status=0", Assert.Single(result.PlatformCalls));
        }

        [Theory]
        [InlineData("BaseWarnServicePlugIn")]
        [InlineData("BillWarnServicePlugIn")]
        [InlineData("RptWarnServicePlugIn")]
        [InlineData("SelfDefWarnServicePlugIn")]
        public void WarnPlugInsKeepTheRowsThatTheConditionFound(string plugIn)
        {
            // Every plug-in variant gets the same seed rows and warn condition, so all four must
            // return the same rows.
            var result = Job.Run(new
            {
                plugin = Warn + "PlugInTest." + plugIn,
                sql = new[] { "INSERT INTO T_BAS_WARNSOLUTION (FID, FBILLNO, FWARNOBJECT) VALUES (1, 'WS001', 'A'), (2, 'WS002', 'B'), (3, 'WS003', 'A')" },
                warnSql = "SELECT FBILLNO FROM T_BAS_WARNSOLUTION WHERE FWARNOBJECT = 'A' ORDER BY FBILLNO"
            });

            // The condition keeps the rows whose FWARNOBJECT is A, giving WS001 and WS003 and
            // dropping WS002.
            Assert.Equal(new[] { "WS001", "WS003" }, Job.Column(result.ReportRows, "FBILLNO"));
        }

        [Theory]
        [InlineData(3, "2099-01-09", "2099-01-19 08:30:00")]
        [InlineData(4, "2099-04-01", "2099-04-30 08:30:00")]
        [InlineData(5, "2099-03-01", "2099-03-27 08:30:00")]
        public void WarnCycleGivesTheNextWeeklyOrMonthlyTime(int unit, string begin, string expected)
        {
            // Unit 5 is sent as UNIT 4 with MoonWeekType 1, so the last two rows are both monthly
            // and differ only in that type. The weekly rows pick Monday and Thursday with
            // FTextWeek 2.
            var result = Job.Run(new
            {
                plugin = Warn + "WarnComputer",
                cycle = new
                {
                    UNIT = Math.Min(unit, 4),
                    EXECUTETIME = "2026-01-01 08:30:00",
                    BEGINTIME = begin,
                    WARNCYCLEWEEK = new[] { new { FTextWeek = 2, FSunday = false, FMonday = true, FTuesday = false, FWednesday = false, FThursday = true, FFriday = false, FSaturday = false } },
                    WARNCYCLEMONTH = new[] { new { MoonWeekType = unit == 5 ? 1 : 0, Integer = 31, MoonWeek = "5", WeekDay = "5" } }
                }
            });

            // In the monthly row, Integer 31 starting from 2099-04-01 is expected to land on April
            // 30, the last day of that month. EXECUTETIME supplies the 08:30:00 time.
            Assert.Equal("next execution: " + expected, Assert.Single(result.Result.Messages));
        }

        [Fact]
        public void WarnCycleByDayRunsTodayOrAfterTheIntervalAtTheExecuteTime()
        {
            // BEGINTIME is already past and EXECUTETIME is midnight, so the expected result is a
            // date only.
            var result = Job.Run(new
            {
                plugin = Warn + "WarnComputer",
                cycle = new { UNIT = 2, EXECUTETIME = "2026-01-01 00:00:00", BEGINTIME = "2026-01-01", WARNCYCLEDAY = new[] { new { DAY = 3 } } }
            });

            // Removes the "next execution: " prefix so the rest can be parsed as a DateTime.
            DateTime next = DateTime.Parse(Assert.Single(result.Result.Messages).Substring("next execution: ".Length));
            // DAY 3 with a past begin gives today plus 3 days at 00:00, which equals
            // DateTime.Today.AddDays(3).
            Assert.Equal(DateTime.Today.AddDays(3), next);
        }

        [Fact]
        public void WarnCycleByDayWaitsForAFutureBeginDay()
        {
            var result = Job.Run(new
            {
                plugin = Warn + "WarnComputer",
                cycle = new { UNIT = 2, EXECUTETIME = "2026-01-01 08:30:00", BEGINTIME = "2099-01-09", WARNCYCLEDAY = new[] { new { DAY = 3 } } }
            });

            // A begin day in the future is used as is, at the execute time, without adding the
            // 3-day interval.
            Assert.Equal("next execution: 2099-01-09 08:30:00", Assert.Single(result.Result.Messages));
        }

        [Fact]
        public void EnablingMessageSettingsRecordsTheReceiversAndRefusesMissingOrForbiddenTemplates()
        {
            // Settings 1 and 2 use template 7 (status A), setting 3 uses template 8 (status B),
            // and setting 4 uses template 9, which has no row.
            var result = Job.Run(new
            {
                plugin = "Kingdee.BOS.App.ServicePlugIn.MessageSet.MsgSettingServicePlugIn",
                form = "BAS_MsgSetting",
                operation = "Enable",
                context = new { userId = 100001 },
                ids = new[] { 1, 2, 3, 4 },
                sql = new[]
                {
                    "INSERT INTO T_BAS_MSGTEMPLATE (FID, FFORBIDSTATUS) VALUES (7, 'A'), (8, 'B')",
                    "INSERT INTO T_BAS_MSGSETTING (FID, FNAME, FMSGTYPE, FOBJECTID, FSENDADMETHOR, FMSGMODELID, FLEVEL, FMSGRECEIVERID, FISSENDCENTERMSG, FISSENDMAILMSG) VALUES (1, 'a', '3', '', '', 7, '2', 'G1', '1', '1'), (2, 'b', '4', 'BD', '2', 7, '1', '', '0', '1'), (3, 'c', '3', '', '', 8, '1', '', '1', '0'), (4, 'd', '3', '', '', 9, '1', '', '1', '0')",
                    "INSERT INTO T_BAS_MSGSETTINGRECEIVER (FID, FUSERID) VALUES (1, 100002), (1, 100003), (2, 100004)",
                    "INSERT INTO T_BAS_MSGRECEIVERUSER (FRECEIVERID, FUSERID) VALUES ('G1', 100003), ('G1', 100005)",
                    "INSERT INTO T_BAS_MSGSETEXECUTERESULT (FMSGSETID, FRECEIVERID) VALUES ('1', 100099)"
                },
                show = new[] { "SELECT FMSGSETID || ':' || FRECEIVERID || ':' || FMESSAGECHANNEL AS R FROM T_BAS_MSGSETEXECUTERESULT ORDER BY FMSGSETID, FRECEIVERID" }
            });

            // Setting 1 merges direct receivers 100002 and 100003 with group G1 (100003 and
            // 100005) with no duplicates. Its old 100099 row is gone. Both send flags give
            // channels "1,3"; setting 2 sends mail only, giving "3".
            Assert.Equal(new[] { "1:100002:1,3", "1:100003:1,3", "1:100005:1,3", "2:100004:3" }, Job.Column(result.Show(0), "R"));
            // Setting 2 is the only one with FMSGTYPE 4 and FSENDADMETHOR 2.
            Assert.Contains("MessageSetService.SendAdMessage msgSetId=2 receivers=100004", result.PlatformCalls);
            // Setting 3 fails because its template is disabled, and setting 4 because its template
            // was deleted.
            Assert.Equal(new[] { "启用失败，消息模板已禁用！", "启用失败，消息模板已删除！" }, result.Result.ValidationErrors.Select(e => e.Message).ToArray());
        }
    }
}
