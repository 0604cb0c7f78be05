/*
 * Runs the service plug-ins for bill code rules, bill types, business tips, business flows,
 * write-back rules and flow publishing through Job.Run, and checks the SQL-to-SQL translation at
 * the end. Each job is an anonymous input naming the plug-in, form and operation, the entities or
 * ids it gets, the seed SQL and the show queries. The asserts then read the show results, the
 * validation errors and the platform calls the host records. The code-rule and bill-type seeds go
 * through With, so the shared Versions query lists the forms a job moved off version '0'. Rows
 * that no id names check that a job leaves other records alone.
 */
using System.Linq;
using Kingdee.BOS.App.Data;
using PlugInHost;
using Xunit;

namespace ServicePlugIn.Tests
{
    /// <summary>bill code rules, bill types, business tips, business flows, write-back rules and the push check</summary>
    public class BillAndFlowJobTests
    {
        /// <summary>
        /// lists the forms whose version is no longer '0'; since Forms seeds both forms at '0', a
        /// form shows up here only when the job changed its version, which these tests read as the
        /// form being refreshed.
        /// </summary>
        private const string Versions = "SELECT FID FROM T_META_OBJECTTYPE WHERE FVERSION <> '0' ORDER BY FID";

        /// <summary>
        /// both forms start at version '0', so Versions is empty until a plug-in touches one of
        /// them.
        /// </summary>
        private static readonly string[] Forms = { "INSERT INTO T_META_OBJECTTYPE (FID, FVERSION) VALUES ('SAL_SaleOrder', '0'), ('STK_TransferIn', '0')" };

        /// <summary>
        /// one rule entity with a single entry of project type 16, increment 1 and length 6; the
        /// seed varies per rule, and isDefault is passed as 0 or 1.
        /// </summary>
        private static object CodeRule(string id, string form, int isDefault, int seed)
        {
            return new { Id = id, Number = id, BillFormID = form, IsDefault = isDefault, BillCodeRuleEntry = new[] { new { ProjectType = 16, Seed = seed, Increment = 1, Length = 6 } } };
        }

        /// <summary>
        /// Forms goes first so the object types exist before any seed row that names them.
        /// </summary>
        private static string[] With(params string[] sql)
        {
            return Forms.Concat(sql).ToArray();
        }

        [Fact]
        public void CodeRuleSaveMovesSerialsToTheSeedMakesTheRuleTheDefaultAndRefreshesTheForm()
        {
            // R2 becomes the default for SAL_SaleOrder with seed 100; R3 stays a non-default rule
            // for STK_TransferIn with seed 0; R1 and R9 are the defaults already stored for the
            // two forms, and only SAL_SaleOrder has a global parameter row.
            var result = Job.Run(new
            {
                plugin = "Kingdee.BOS.App.ServicePlugIn.BillCodeRuleSavePlugIn",
                form = "BOS_BillCodeRule",
                operation = "Save",
                entities = new[] { CodeRule("R2", "SAL_SaleOrder", 1, 100), CodeRule("R3", "STK_TransferIn", 0, 0) },
                sql = With(
                    "INSERT INTO T_BAS_BILLCODERULE (FRULEID, FBILLFORMID, FISDEFAULT) VALUES ('R1', 'SAL_SaleOrder', '1'), ('R9', 'STK_TransferIn', '1')",
                    "INSERT INTO T_BAS_BILLCODES (FCODEID, FRULEID, FNUMMAX, FLENGTH) VALUES ('C1', 'R2', 5, 4), ('C2', 'R2', 500, 8), ('C3', 'R3', 7, 4)",
                    "INSERT INTO T_BAS_BILLGLOBALPARAM (FID, FBILLFORMID, FISORGCTRLBILLCODE) VALUES (1, 'SAL_SaleOrder', '1')"),
                show = new[] { "SELECT FRULEID FROM T_BAS_BILLCODERULE WHERE FISDEFAULT = '1' ORDER BY FRULEID", "SELECT FNUMMAX || '/' || FLENGTH AS V FROM T_BAS_BILLCODES ORDER BY FCODEID", Versions }
            });

            Assert.True(result.IsSuccess, result.Text);
            // R2 takes the default from R1 on the same form, while R9 keeps its default because R3
            // is saved as not default.
            Assert.Equal(new[] { "R2", "R9" }, Job.Column(result.Show(0), "FRULEID"));
            // a seed of 0 leaves the serials; the lengths grow where they are short
            Assert.Equal(new[] { "99/6", "500/8", "7/6" }, Job.Column(result.Show(1), "V"));
            // only the form of the rule saved as default is refreshed; R3's form keeps version
            // '0'.
            Assert.Equal(new[] { "SAL_SaleOrder" }, Job.Column(result.Show(2), "FID"));
            // both saved rules get an UpdateCtrlType and a cache removal, in entity order;
            // isCtrlOrg is True only for SAL_SaleOrder, the one form whose global parameter row
            // has FISORGCTRLBILLCODE '1'.
            Assert.Equal(new[]
            {
                "BillNoRuleService.UpdateCtrlType formId=SAL_SaleOrder isCtrlOrg=True",
                "BillNoRepairService.RemoveFormIsAutoRepairCache formId=SAL_SaleOrder",
                "BillNoRuleService.UpdateCtrlType formId=STK_TransferIn isCtrlOrg=False",
                "BillNoRepairService.RemoveFormIsAutoRepairCache formId=STK_TransferIn"
            }, result.PlatformCalls);
        }

        [Fact]
        public void CodeRuleDeleteRefreshesAndClearsTheRepairCacheOfEachForm()
        {
            // R1 has an empty form id, R2 and R3 name the two forms, and R4 is not deleted and
            // shares SAL_SaleOrder with R3.
            var result = Job.Run(new
            {
                plugin = "Kingdee.BOS.App.ServicePlugIn.BillCodeRuleDeletePlugIn",
                form = "BOS_BillCodeRule",
                operation = "Delete",
                ids = new[] { "R1", "R2", "R3" },
                sql = With(
                    "INSERT INTO T_BAS_BILLCODERULE (FRULEID, FBILLFORMID) VALUES ('R1', ''), ('R2', 'STK_TransferIn'), ('R3', 'SAL_SaleOrder'), ('R4', 'SAL_SaleOrder')",
                    "INSERT INTO T_BAS_BILLCODERULEENTRY (FENTRYID, FRULEID) VALUES (1, 'R2'), (2, 'R4')"),
                show = new[] { "SELECT FRULEID FROM T_BAS_BILLCODERULE", "SELECT FRULEID FROM T_BAS_BILLCODERULEENTRY", Versions }
            });

            Assert.True(result.IsSuccess, result.Text);
            // all three named rules go, R1 included despite having no form.
            Assert.Equal(new[] { "R4" }, Job.Column(result.Show(0), "FRULEID"));
            // the entry row of R2 is removed with its rule, and R4's entry stays.
            Assert.Equal(new[] { "R4" }, Job.Column(result.Show(1), "FRULEID"));
            // the rule without a form is passed over
            Assert.Equal(new[] { "SAL_SaleOrder", "STK_TransferIn" }, Job.Column(result.Show(2), "FID"));
            // one cache removal per rule that has a form, in the order of the ids: R2 then R3.
            Assert.Equal(new[]
            {
                "BillNoRepairService.RemoveFormIsAutoRepairCache formId=STK_TransferIn",
                "BillNoRepairService.RemoveFormIsAutoRepairCache formId=SAL_SaleOrder"
            }, result.PlatformCalls);
        }

        /// <summary>
        /// BT1 is the stored default type of SAL_SaleOrder and BT9 that of STK_TransferIn.
        /// </summary>
        private static readonly string BillTypes = "INSERT INTO T_BAS_BILLTYPE (FBILLTYPEID, FBILLFORMID, FISDEFAULT) VALUES ('BT1', 'SAL_SaleOrder', '1'), ('BT9', 'STK_TransferIn', '1')";

        /// <summary>
        /// BT2 and BT3 both belong to SAL_SaleOrder; only BT2 can be the default, and only when
        /// isDefault is true.
        /// </summary>
        private static object BillTypeSave(bool isDefault)
        {
            return new
            {
                plugin = "Kingdee.BOS.App.ServicePlugIn.BillTypeSavePlugIn",
                form = "BOS_BillType",
                operation = "Save",
                entities = new[] { new { Id = "BT2", BillFormID_Id = "SAL_SaleOrder", IsDefault = isDefault }, new { Id = "BT3", BillFormID_Id = "SAL_SaleOrder", IsDefault = false } },
                sql = With(BillTypes),
                show = new[] { "SELECT FBILLTYPEID FROM T_BAS_BILLTYPE WHERE FISDEFAULT = '1' ORDER BY FBILLTYPEID", Versions }
            };
        }

        [Fact]
        public void BillTypeSaveKeepsOneDefaultTypeForTheForm()
        {
            var result = Job.Run(BillTypeSave(true));

            Assert.True(result.IsSuccess, result.Text);
            // BT2 replaces BT1 as the default of SAL_SaleOrder; BT9 is kept because it belongs to
            // another form.
            Assert.Equal(new[] { "BT2", "BT9" }, Job.Column(result.Show(0), "FBILLTYPEID"));
            Assert.Equal(new[] { "SAL_SaleOrder" }, Job.Column(result.Show(1), "FID"));
            // the one cache clear names the old default BT1 and the new default BT2.
            Assert.Equal("BusinessDataService.ClearCache type=FBillHead table=T_BAS_BILLTYPE ids=BT1,BT2", Assert.Single(result.PlatformCalls));
        }

        [Fact]
        public void BillTypeSaveWithoutADefaultOnlyRefreshesTheForm()
        {
            var result = Job.Run(BillTypeSave(false));

            Assert.True(result.IsSuccess, result.Text);
            // with no new default, BT1 stays the default of SAL_SaleOrder and no cache is cleared,
            // though the form is still refreshed.
            Assert.Equal(new[] { "BT1", "BT9" }, Job.Column(result.Show(0), "FBILLTYPEID"));
            Assert.Equal(new[] { "SAL_SaleOrder" }, Job.Column(result.Show(1), "FID"));
            Assert.Empty(result.PlatformCalls);
        }

        private static object BillTypeJob(string plugin, string operation)
        {
            // BT1 and BT9 are the targets; BT2 is seeded without an id in the list, as a
            // bystander.
            return new
            {
                plugin = "Kingdee.BOS.App.ServicePlugIn." + plugin,
                form = "BOS_BillType",
                operation,
                ids = new[] { "BT1", "BT9" },
                sql = With(BillTypes, "INSERT INTO T_BAS_BILLTYPE (FBILLTYPEID, FBILLFORMID) VALUES ('BT2', 'SAL_SaleOrder')"),
                show = new[] { Versions, "SELECT FBILLTYPEID FROM T_BAS_BILLTYPE" }
            };
        }

        [Fact]
        public void BillTypeAuditClearsTheParameterCacheOfEachTypeAndRefreshesTheirForms()
        {
            var result = Job.Run(BillTypeJob("BillTypeAuditPlugIn", "Audit"));

            Assert.True(result.IsSuccess, result.Text);
            // both targets' forms are refreshed.
            Assert.Equal(new[] { "SAL_SaleOrder", "STK_TransferIn" }, Job.Column(result.Show(0), "FID"));
            // the cache key joins the type id, its form id and the BOS_BILLTYPEPARACache suffix,
            // one clear per audited type.
            Assert.Equal(new[]
            {
                "CacheUtil.ClearCache dbId=:memory: region=Kingdee.BOS.App.Core key=BT1_SAL_SaleOrder_BOS_BILLTYPEPARACache",
                "CacheUtil.ClearCache dbId=:memory: region=Kingdee.BOS.App.Core key=BT9_STK_TransferIn_BOS_BILLTYPEPARACache"
            }, result.PlatformCalls);
        }

        [Fact]
        public void BillTypeAuditLeavesAnotherOperationAlone()
        {
            // the audit plug-in is run on Submit here, so neither forms nor caches should change.
            var result = Job.Run(BillTypeJob("BillTypeAuditPlugIn", "Submit"));

            Assert.True(result.IsSuccess, result.Text);
            Assert.Empty(Job.Column(result.Show(0), "FID"));
            Assert.Empty(result.PlatformCalls);
        }

        [Fact]
        public void BillTypeDeleteRefreshesTheFormsOfTheDeletedTypes()
        {
            var result = Job.Run(BillTypeJob("BillTypeDeletePlugIn", "Delete"));

            Assert.True(result.IsSuccess, result.Text);
            Assert.Equal(new[] { "SAL_SaleOrder", "STK_TransferIn" }, Job.Column(result.Show(0), "FID"));
            // BT1 and BT9 are deleted and BT2, not in the ids, remains.
            Assert.Equal(new[] { "BT2" }, Job.Column(result.Show(1), "FBILLTYPEID"));
        }

        private static object BizTips(string plugin, string operation)
        {
            // ids 1 and 2 are the targets; TIP3 is never named, so it must never get a modify
            // date.
            return new
            {
                plugin = "Kingdee.BOS.App.ServicePlugIn.BizTips." + plugin,
                form = "BOS_BizTips",
                operation,
                ids = new[] { 1, 2 },
                sql = new[] { "INSERT INTO T_BOS_BIZTIPS (FID, FNUMBER) VALUES (1, 'TIP1'), (2, 'TIP2'), (3, 'TIP3')" },
                show = new[] { "SELECT FID FROM T_BOS_BIZTIPS WHERE FMODIFYDATE IS NOT NULL ORDER BY FID" }
            };
        }

        [Theory]
        [InlineData("BizTipsAuditPlugIn", "UnAudit", true)]
        [InlineData("BizTipsAuditPlugIn", "Forbid", false)]
        [InlineData("BizTipsForbidPlugIn", "Disable", true)]
        [InlineData("BizTipsForbidPlugIn", "Audit", false)]
        public void BizTipsStampTheModifyDateOnTheirOwnOperationsOnly(string plugin, string operation, bool stamped)
        {
            var result = Job.Run(BizTips(plugin, operation));

            Assert.True(result.IsSuccess, result.Text);
            // when stamped, exactly the two targeted tips carry a modify date.
            Assert.Equal(stamped ? new[] { "1", "2" } : new string[0], Job.Column(result.Show(0), "FID"));
        }

        /// <summary>a multilingual text as the input writes it: by LCID</summary>
        private static System.Collections.Generic.Dictionary<string, string> Text(string chinese)
        {
            return new System.Collections.Generic.Dictionary<string, string> { { "2052", chinese } };
        }

        [Fact]
        public void BusinessFlowSaveHandsEachFlowAsADraftToTheFlowService()
        {
            // two flows, each with a name under LCID 2052 and an object type given as a nested Id.
            var result = Job.Run(new
            {
                plugin = "Kingdee.BOS.App.ServicePlugIn.BusinessFlow.BusinessFlowSavePlugIn",
                form = "BOS_BusinessFlow",
                operation = "Save",
                entities = new object[]
                {
                    new { Id = "BF1", Number = "N1", Name = Text("销售"), FObjectTypeId = new { Id = "SAL_SaleOrder" } },
                    new { Id = "BF2", Number = "N2", Name = Text("采购"), FObjectTypeId = new { Id = "PUR_PurchaseOrder" } }
                }
            });

            Assert.True(result.IsSuccess, result.Text);
            // one SaveModel call per flow, in entity order; the name comes from the 2052 text,
            // description and designerXml go out empty, enableStatus is Enable and status is
            // Draft.
            Assert.Equal(new[]
            {
                "BusinessFlowService.SaveModel id=BF1 number=N1 name=销售 description= objectTypeId=SAL_SaleOrder designerXml= enableStatus=Enable status=Draft",
                "BusinessFlowService.SaveModel id=BF2 number=N2 name=采购 description= objectTypeId=PUR_PurchaseOrder designerXml= enableStatus=Enable status=Draft"
            }, result.PlatformCalls);
        }

        private static object SaleOrderDelete(string plugin)
        {
            // IsPushValidator is attached to the delete of orders 1 and 2; the flow instance row
            // records that order 1 was pushed to row 7 of T_SAL_OUTSTOCK, and order 3 is not in
            // the ids.
            return new
            {
                plugin,
                form = "SAL_SaleOrder",
                operation = "Delete",
                validators = new[] { "Kingdee.BOS.App.Core.Validation.IsPushValidator" },
                ids = new[] { 1, 2 },
                sql = new[]
                {
                    "INSERT INTO T_SAL_ORDER (FID, FBILLNO) VALUES (1, 'SO1'), (2, 'SO2'), (3, 'SO3')",
                    "INSERT INTO T_BF_INSTANCEENTRY (FSTABLENAME, FSID, FTTABLENAME, FTID) VALUES ('T_SAL_ORDER', '1', 'T_SAL_OUTSTOCK', '7')"
                },
                show = new[] { "SELECT FID FROM T_SAL_ORDER ORDER BY FID" }
            };
        }

        [Fact]
        public void RemovePushValidatorLetsAPushedOrderBeDeleted()
        {
            var result = Job.Run(SaleOrderDelete("Kingdee.BOS.App.ServicePlugIn.BusinessFlow.RemovePushValidatorPlugIn"));

            Assert.True(result.IsSuccess, result.Text);
            // the validator never runs under this plug-in, so the pushed order 1 is deleted with
            // order 2.
            Assert.DoesNotContain("IsPushValidator.Validate", result.Events);
            Assert.Equal(new[] { "3" }, Job.Column(result.Show(0), "FID"));
        }

        [Fact]
        public void ThePushCheckKeepsAPushedOrderWhereNoPlugInRemovesIt()
        {
            // BizTipsForbidPlugIn leaves the validators as they are, so the push check runs.
            var result = Job.Run(SaleOrderDelete("Kingdee.BOS.App.ServicePlugIn.BizTips.BizTipsForbidPlugIn"));

            // only order 1 is refused; the title carries its bill number and the message names the
            // target table and id from the flow instance row.
            var error = Assert.Single(result.Result.ValidationErrors);
            Assert.Equal("1", error.BillPKID);
            Assert.Equal("SO1", error.Title);
            Assert.Equal("已下推到T_SAL_OUTSTOCK（7），不能删除。", error.Message);
            // order 2 is still deleted, and order 3 was never named.
            Assert.Equal(new[] { "1", "3" }, Job.Column(result.Show(0), "FID"));
        }

        private static object WriteBackRules(string operation, params string[] sql)
        {
            // the UPDATE is appended after the caller's inserts, so every seeded rule starts at
            // version '0' and the show query lists only the rules the operation changed.
            return new
            {
                plugin = "Kingdee.BOS.App.ServicePlugIn.BusinessFlow.WriteBackRuleStatusPlugIn",
                form = "BF_WriteBackRule",
                operation,
                ids = new[] { "WB1", "WB2", "WB3", "WB4" },
                sql = sql.Concat(new[] { "UPDATE T_BF_WRITEBACKRULE SET FVERSION = '0'" }).ToArray(),
                show = new[] { "SELECT FID FROM T_BF_WRITEBACKRULE WHERE FVERSION <> '0' ORDER BY FID" }
            };
        }

        [Fact]
        public void ForbidRefusesTheRulesThatTheirSettingsKeepEnabled()
        {
            // WB2 and WB3 have a setting with value '1', WB4 one with '0', and WB1 none; only
            // entry 1 has texts, in locales 2052 and 1033.
            var result = Job.Run(WriteBackRules("Forbid",
                "INSERT INTO T_BF_WRITEBACKRULE (FID, FNAME) VALUES ('WB1', 'a'), ('WB2', 'b'), ('WB3', 'c'), ('WB4', 'd')",
                "INSERT INTO T_BAS_MODELEXTSETTINGENTRY (FENTRYID, FKEY, FVALUE) VALUES (1, 'WB2', '1'), (2, 'WB3', '1'), (3, 'WB4', '0')",
                "INSERT INTO T_BAS_MODELEXTSETTINGENTRY_L (FENTRYID, FLOCALEID, FMESSAGE) VALUES (1, 2052, '预置规则'), (1, 1033, 'preset')"));

            Assert.True(result.IsSuccess, result.Text);
            // WB2's message is the 2052 text of its setting entry; WB3's entry has no text, so a
            // fixed message is used instead; the title joins a fixed prefix with the rule name.
            Assert.Equal(new[] { "WB2 禁用：b 预置规则", "WB3 禁用：c 该反写规则禁止禁用" },
                result.Result.ValidationErrors.Select(e => e.BillPKID + " " + e.Title + " " + e.Message));
            // WB1 with no setting and WB4 with value '0' are forbidden; the job still succeeds
            // despite the two refusals.
            Assert.Equal(new[] { "WB1", "WB4" }, Job.Column(result.Show(0), "FID"));
        }

        [Fact]
        public void UnForbidNeedsATargetWithLinksAndAFormulaOverItsHeadAndLinkedEntry()
        {
            // WB1 targets SAL_SaleOrder with fields the test name takes as head and linked-entry
            // fields, WB2 has no target, WB3 uses FPlanQty, and WB4 targets STK_Inventory.
            var result = Job.Run(WriteBackRules("UnForbid",
                "INSERT INTO T_BF_WRITEBACKRULE (FID, FTARGETFORMID, FFORMULA) VALUES ('WB1', 'SAL_SaleOrder', 'FQty * 2 + FBillNo'), ('WB2', '', 'FQty'), "
                + "('WB3', 'SAL_SaleOrder', 'ROUND(FPlanQty, 2)'), ('WB4', 'STK_Inventory', 'FBaseQty')"));

            Assert.True(result.IsSuccess, result.Text);
            // one refusal each for the empty target, the formula field outside the head and linked
            // entry, and the target form with no link configuration.
            Assert.Equal(new[]
            {
                "WB2 E 下游单据必须设定",
                "WB3 E 反写值计算公式所用的字段，必须是单据头及关联主单据体中的字段。",
                "WB4 E 下游单据即时库存的单据关联配置未设定，无法支持联查、反写"
            }, result.Result.ValidationErrors.Select(e => e.BillPKID + " E " + e.Message));
            // only WB1 passes every check and has its version changed.
            Assert.Equal(new[] { "WB1" }, Job.Column(result.Show(0), "FID"));
        }

        private static object Row(string type, string version, string procDef, string begin, string end)
        {
            // a null type gives a row with no bill type object; the names built here are what the
            // refusal messages quote.
            return new
            {
                FBillTypeId = type == null ? null : new { Id = type, Name = "类型" + type },
                BFVersionId = new { Id = version, Name = "流程" + procDef, NVersion = version, ProcDefId_Id = procDef },
                BeginDate = begin,
                EndDate = end
            };
        }

        private static object Publish(int id, string entryForm, params object[] rows)
        {
            return new { Id = id, Number = "PUB" + id, EntryFormId = new { Id = entryForm, Name = "表单" + entryForm }, PublishEntry = rows };
        }

        private static RunResult RunPublish(params object[] entities)
        {
            // publish 1 is already stored with PUR_PurchaseOrder as its entry form.
            return Job.Run(new
            {
                plugin = "Kingdee.BOS.App.ServicePlugIn.BusinessFlow.PublishSavePlugIn",
                form = "BF_Publish",
                operation = "Save",
                entities,
                sql = new[] { "INSERT INTO T_BF_PUBLISH (FID, FNUMBER, FENTRYFORMID) VALUES (1, 'PUB1', 'PUR_PurchaseOrder')" },
                show = new[] { "SELECT FID FROM T_BF_PUBLISH ORDER BY FID", "SELECT FID, FBILLTYPEID FROM T_BF_PUBLISHENTRY ORDER BY FENTRYID" }
            });
        }

        [Fact]
        public void PublishSaveStoresFlowsWhosePeriodsFollowEachOther()
        {
            // the two BT1 rows of flow P1 follow each other, V1 ending 2026-06-30 and V2 starting
            // 2026-07-01, so they do not overlap; BT2 is a separate type.
            var result = RunPublish(
                Publish(2, "SAL_SaleOrder", Row("BT1", "V1", "P1", "2026-01-01", "2026-06-30"), Row("BT1", "V2", "P1", "2026-07-01", null), Row("BT2", "V3", "P2", "2026-01-01", null)),
                Publish(3, "STK_Inventory", Row(null, "V9", "P9", "2026-01-01", null)));

            Assert.True(result.IsSuccess, result.Text);
            Assert.Empty(result.Result.ValidationErrors);
            Assert.Equal(new[] { "1", "2", "3" }, Job.Column(result.Show(0), "FID"));
            // one entry row per published row in entry order; the row of publish 3 with no type is
            // stored as an empty string.
            Assert.Equal(new[] { "BT1", "BT1", "BT2", "" }, Job.Column(result.Show(1), "FBILLTYPEID"));
        }

        [Fact]
        public void PublishSaveRefusesARepeatedEntryFormRepeatedVersionsOverlapsAndMissingBillTypes()
        {
            // publish 2 repeats the entry form of the stored publish 1; publish 3 repeats type
            // BT1, flow P1 and version V1; publish 4 has V1 running to 2026-12-31 while V2 starts
            // 2026-06-01, and its third row has no type.
            var result = RunPublish(
                Publish(2, "PUR_PurchaseOrder"),
                Publish(3, "SAL_SaleOrder", Row("BT1", "V1", "P1", "2026-01-01", null), Row("BT1", "V1", "P1", "2027-01-01", null)),
                Publish(4, "SAL_SaleOrder", Row("BT1", "V1", "P1", "2026-01-01", "2026-12-31"), Row("BT1", "V2", "P1", "2026-06-01", null), Row(null, "V3", "P3", "2026-01-01", null)));

            Assert.False(result.IsSuccess);
            // one error per bad publish; the two faults of publish 4 are joined into one message
            // with a semicolon.
            Assert.Equal(new[]
            {
                "2 入口单据“表单PUR_PurchaseOrder”已经在别处做配置，相同的入口单据不能重复配置。",
                "3 单据类型=类型BT1，业务流程=流程P1，版本=V1重复配置。",
                "4 单据体第3行，单据类型不能空;单据类型=类型BT1，业务流程=流程P1，版本：V1,V2的生效期间有重叠。"
            }, result.Result.ValidationErrors.Select(e => e.BillPKID + " " + e.Message));
            // no new publish is saved, so only the stored publish 1 remains.
            Assert.Equal(new[] { "1" }, Job.Column(result.Show(0), "FID"));
        }

        [Fact]
        public void TopBecomesALimitAtTheEndOfTheSelect()
        {
            // TOP n is cut from the select list, leaving two spaces where it stood, and LIMIT n is
            // appended at the end.
            Assert.Equal("SELECT  B.FMESSAGE FROM T WHERE A = 1 LIMIT 1", SqlTranslator.Translate("SELECT TOP 1 B.FMESSAGE FROM T WHERE A = 1"));
        }
    }
}
