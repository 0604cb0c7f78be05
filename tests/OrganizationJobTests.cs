/*
 * Exercises organization, base-data control, allocation and integrated-bill service plug-ins
 * through Job.Run. Each test gives the plug-in, form, operation, entities, seed SQL and follow-up
 * queries, then compares the returned Show tables, PlatformCalls and Result messages against
 * expected values. The same Result also carries validation errors and operate results. Helpers
 * such as Allocate, Forbid and ChangeBillOrg share one fixture across several tests, each run with
 * different options. One test instead drives DBUtils directly on an in-memory SQLite connection,
 * checking SQL forms the plug-ins use.
 */
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using PlugInHost;
using Xunit;

namespace ServicePlugIn.Tests
{
    /// <summary>organizations, base data control and allocation: their jobs through the host</summary>
    public class OrganizationJobTests
    {
        /// <summary>
        /// Namespace prefix that, with a class name appended, gives the plug-in to load.
        /// </summary>
        private const string Org = "Kingdee.BOS.App.ServicePlugIn.Organization.";

        /// <summary>
        /// Prefix of the cache call expected per saved control policy. The createOrgId of 1 matches
        /// CreateOrg_Id in Policy, and the base data type id is appended to it.
        /// </summary>
        private const string PolicyCache = "OrganizationService.ClearBDControlPolicyCache createOrgId=1 baseDataTypeId=";

        /// <summary>
        /// Flattens each row to its values joined by "|". A null column therefore shows as an empty
        /// slot, as "3||" does in the integrated-bill test.
        /// </summary>
        private static string[] Rows(System.Data.DataTable table)
        {
            return table.Rows.Cast<System.Data.DataRow>().Select(r => string.Join("|", r.ItemArray)).ToArray();
        }

        [Fact]
        public void OrganizationSaveMakesAnAccountingOrgItsOwnParentClearsTheCachesAndRefusesAnEmptySave()
        {
            // Org 100 has AcctOrgType "1" and parent 1, and it is expected to become its own
            // parent (100|100). Org 101 has type "0" and keeps parent 100.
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
            // Both caches are cleared once for the whole save, with the org ids listed in entity
            // order.
            Assert.Equal(new[] { "PermissionService.ClearOrganizationCache orgIds=100,101", "CacheUtil.ClearCache dbId=:memory: region=ORG_Organizations" }, result.PlatformCalls);
            // The same plug-in with no entities must report an ArgumentNullException message.
            var empty = Job.Run(new { plugin = Org + "OrganizationServiceSavePlugIn", form = "ORG_Organizations", operation = "Save", entities = new object[0] });
            Assert.Contains(empty.Result.Messages, m => m.StartsWith("ArgumentNullException") && m.Contains("对象为空"));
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

            // Parameters of 100 and 101 are removed and only org 102's row remains.
            Assert.Equal(new[] { "102" }, Rows(result.Show(0)));
        }

        [Fact]
        public void OrganizationAuditMakesTheChosenPolicyTheOnlyDefaultOrAddsIt()
        {
            // Seeded rows map to policy, default flag and org. For org 100, policy 1 is chosen: it
            // goes from 0 to default, and policy 4 loses its default. For org 101, policy 2 is
            // chosen: it has no row, so one is added as default, and policy 3 loses its default.
            // Org 102 chooses nothing, and its policy 1 row is expected to lose its default flag.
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
                sql = new[] { "INSERT INTO T_FA_ACCTPOLICYORG VALUES (1001, 1, '0', 100, '1'), (1002, 3, '1', 101, '1'), (1003, 1, '1', 102, '1'), (1004, 4, '1', 100, '1')" },
                show = new[] { "SELECT FACCTPOLICYID, FISDEFAULT, FACCTORGID FROM T_FA_ACCTPOLICYORG ORDER BY FACCTORGID, FACCTPOLICYID" }
            });

            Assert.Equal(new[] { "1|1|100", "4|0|100", "2|1|101", "3|0|101", "1|0|102" }, Rows(result.Show(0)));
        }
        [Fact]
        public void BaseDataTypeSaveRenewsTheReferringFormsAndCarriesTheCustomerStrategy()
        {
            // Saving BD_Customer with strategy "2" is expected to set the same strategy on
            // BD_Customer_All and BD_GroupCustomer, but not on BD_Supplier.
            var result = Job.Run(new
            {
                plugin = Org + "BaseDataTypeServiceSavePlugIn",
                form = "BOS_BaseDataType",
                operation = "Save",
                entities = new[] { new { Id = "BD_Customer", StrategyType = "2" } },
                sql = new[]
                {
                    "INSERT INTO T_META_BASEDATATYPE VALUES ('BD_Customer', '1'), ('BD_Customer_All', '1'), ('BD_GroupCustomer', '1'), ('BD_Supplier', '1')",
                    "INSERT INTO T_META_OBJECTTYPEREF VALUES ('SAL_SaleOrder', 'BD_Customer'), ('PUR_PurchaseOrder', 'BD_Supplier')",
                    "INSERT INTO T_META_OBJECTTYPE (FID, FVERSION) VALUES ('BD_Customer', '0'), ('SAL_SaleOrder', '0'), ('PUR_PurchaseOrder', '0')"
                },
                show = new[] { "SELECT FBASEDATATYPEID, FSTRATEGYTYPE FROM T_META_BASEDATATYPE ORDER BY FBASEDATATYPEID", "SELECT FID FROM T_META_OBJECTTYPE WHERE FVERSION <> '0' ORDER BY FID" }
            });

            Assert.True(result.IsSuccess, result.Text);
            Assert.Equal(new[] { "BD_Customer|2", "BD_Customer_All|2", "BD_GroupCustomer|2", "BD_Supplier|1" }, Rows(result.Show(0)));
            // Versions are expected to change only for BD_Customer and SAL_SaleOrder, the form
            // that refers to it. PUR_PurchaseOrder refers to BD_Supplier and keeps version '0'.
            Assert.Equal(new[] { "BD_Customer", "SAL_SaleOrder" }, Job.Column(result.Show(1), "FID"));
        }

        /// <summary>
        /// Builds a control policy whose type and create org are filled both as id fields and as
        /// nested objects. Each target org becomes one TargetOrgEntrys row.
        /// </summary>
        private static object Policy(string id, string type, params int[] targetOrgs)
        {
            return new
            {
                Id = id,
                BaseDataType_Id = type,
                BaseDataType = new { Id = type, Name = type + " name" },
                CreateOrg_Id = 1,
                CreateOrg = new { Id = 1, Name = "HQ" },
                TargetOrgEntrys = targetOrgs.Select(o => new { TargetOrg_Id = o }).ToArray()
            };
        }

        [Fact]
        public void ControlPolicySaveRefusesToDropATargetOrgWithDataInSyncAndSavesTheOthers()
        {
            // Both policies are saved with target org 100 only, so the save would drop 101 and 102
            // from P1 and 101 from P2. P1 is refused over South (101), whose detail and log header
            // both carry 'I'. North (102), whose detail carries 'C', is not named. P2's detail to
            // 101 is 'I' but its header is 'C', and P2 is saved.
            var result = Job.Run(new
            {
                plugin = Org + "BaseDataControlPolicySaveServicePlugIn",
                form = "ORG_BDCtrlPolicy",
                operation = "Save",
                entities = new[] { Policy("P1", "BD_Material", 100), Policy("P2", "BD_Customer", 100) },
                sql = new[]
                {
                    "INSERT INTO T_ORG_ORGANIZATIONS_L VALUES (101, 2052, 'South'), (102, 2052, 'North')",
                    "INSERT INTO T_ORG_BDCTRLTORGENTRY (FTORGENTRYID, FPOLICYID, FTARGETORGID) VALUES (1, 'P1', 100), (2, 'P1', 101), (3, 'P1', 102), (4, 'P2', 100), (5, 'P2', 101)",
                    "INSERT INTO T_ORG_AUTOALLOCLOGINFO VALUES (1, 'BD_Material', 'I'), (2, 'BD_Customer', 'C')",
                    "INSERT INTO T_ORG_AUTOALLOCLOGDETAIL VALUES (1, 'BD_Material', '5001', 1, 101, 'I'), (1, 'BD_Material', '5002', 1, 102, 'C'), (2, 'BD_Customer', '6001', 1, 101, 'I')"
                },
                show = new[] { "SELECT FPOLICYID, FTARGETORGID FROM T_ORG_BDCTRLTORGENTRY ORDER BY FPOLICYID, FTARGETORGID" }
            });

            Assert.Contains("BD_Material name 的分配目标组织为 South 的控制策略不能删除", Assert.Single(result.Result.ValidationErrors).Message);
            // A refused policy keeps all its target rows, while P2 loses 101.
            Assert.Equal(new[] { "P1|100", "P1|101", "P1|102", "P2|100" }, Rows(result.Show(0)));
            // The policy cache is cleared only for the policy that was saved, followed by one org
            // filter cache clear.
            Assert.Equal(new[] { PolicyCache + "BD_Customer", "OrganizationService.ClearOrgFilterCache" }, result.PlatformCalls);
        }

        [Fact]
        public void ControlPolicySortSaveClearsTheCacheOfEachPolicyAndNeedsItsBaseDataType()
        {
            // The cache is cleared once per policy, in entity order, then the org filter cache
            // once. A policy with no base data type, P4, is expected to end in a
            // NullReferenceException message.
            var result = Job.Run(new
            {
                plugin = Org + "BaseDataControlPolicySaveSortDataServicePlugIn",
                form = "ORG_BDCtrlPolicy",
                operation = "Save",
                entities = new[] { Policy("P1", "BD_Material", 102, 100), Policy("P3", "BD_Supplier", 101) }
            });
            var empty = Job.Run(new { plugin = Org + "BaseDataControlPolicySaveSortDataServicePlugIn", form = "ORG_BDCtrlPolicy", operation = "Save", entities = new[] { new { Id = "P4" } } });

            Assert.True(result.IsSuccess, result.Text);
            Assert.Equal(new[] { PolicyCache + "BD_Material", PolicyCache + "BD_Supplier", "OrganizationService.ClearOrgFilterCache" }, result.PlatformCalls);
            Assert.Contains(empty.Result.Messages, m => m.StartsWith("NullReferenceException"));
        }

        [Fact]
        public void ListParametersConvertToVarcharInsertWithoutIntoAndUpdateFromSelectRunOnSqlite()
        {
            // Checks SQL forms on SQLite through DBUtils: an Int64Array parameter expanded by
            // GetSqlWithCardinality, Convert(varchar, ...), INSERT without INTO, and a row-value
            // UPDATE from a correlated select.
            using (var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=:memory:"))
            {
                connection.Open();
                var ctx = new Context(connection);
                var ids = new[] { new SqlParam("@IDS", KDDbType.Int64Array, new long[] { 3, 5 }) }.ToList();
                // GetSqlWithCardinality yields a subquery over @IDS that is aliased b with an FID
                // column. Rows 3 and 5 of the 3, 4, 5 union match it.
                string sql = "SELECT FID FROM (SELECT 3 FID UNION SELECT 4 UNION SELECT 5) T WHERE EXISTS (" + Kingdee.BOS.Util.StringUtils.GetSqlWithCardinality(2, "@IDS") + " WHERE b.FID = T.FID) ORDER BY FID";

                Assert.Equal(new[] { "3", "5" }, Job.Column(DBUtils.ExecuteDataSet(ctx, sql, ids).Tables[0], "FID"));
                Assert.Equal("5:7", DBUtils.ExecuteDataSet(ctx, "SELECT Convert(varchar, 5) || ':' || Convert(varchar, 7)").Tables[0].Rows[0][0]);
                DBUtils.Execute(ctx, "CREATE TABLE A (K INT, V INT); CREATE TABLE B (K INT, V INT); INSERT A (K, V) VALUES (1, 0), (2, 0); INSERT B VALUES (1, 9)");
                // Only K=1 has a matching B row. K=2 is expected to keep V=0 rather than be set to
                // null.
                DBUtils.Execute(ctx, "UPDATE A SET (V) = (SELECT B.V FROM B WHERE B.K = A.K)");
                Assert.Equal(new[] { "9", "0" }, Job.Column(DBUtils.ExecuteDataSet(ctx, "SELECT V FROM A ORDER BY K").Tables[0], "V"));
            }
        }
        [Fact]
        public void AllocateCycleSaveRefusesAMinuteCycleUnderAnHour()
        {
            // Entity 2, with UNIT "1" and a DAY of 59, is the only one refused. A DAY of exactly
            // 60, UNIT "2", and an empty WARNCYCLEDAY all pass, and only 1, 3 and 4 are stored.
            var result = Job.Run(new
            {
                plugin = Org + "AllocateCycleSavePlugIn",
                form = "BAS_AllocateCycle",
                operation = "Save",
                entities = new object[]
                {
                    new { Id = 1, UNIT = "1", WARNCYCLEDAY = new[] { new { DAY = 60 } } },
                    new { Id = 2, UNIT = "1", WARNCYCLEDAY = new[] { new { DAY = 59 } } },
                    new { Id = 3, UNIT = "2", WARNCYCLEDAY = new[] { new { DAY = 1 } } },
                    new { Id = 4, UNIT = "1", WARNCYCLEDAY = new object[0] }
                },
                show = new[] { "SELECT FID FROM T_BAS_ALLOCATECYCLE ORDER BY FID" }
            });

            Assert.Equal("间隔时间不能少于60分钟！", Assert.Single(result.Result.ValidationErrors).Message);
            Assert.Equal(new[] { "1", "3", "4" }, Rows(result.Show(0)));
        }

        [Fact]
        public void AssetOrgUnAuditRefusesAnAuditedAssetOrgThatHoldsCards()
        {
            // Every org holds a card. Org 100 is refused: it is status "C" and its functions
            // include 108. Org 101 passes because it is "C" without 108, and org 102 passes
            // because it has 108 but status "B".
            var result = Job.Run(new
            {
                plugin = Org + "AssetOrgServiceUnAuditPlugIn",
                form = "ORG_Organizations",
                operation = "UnAudit",
                entities = new[]
                {
                    new { Id = 100, Number = "100", Name = "East", DocumentStatus = "C", ForbidStatus = "A", OrgFunctions = "101,108" },
                    new { Id = 101, Number = "101", Name = "South", DocumentStatus = "C", ForbidStatus = "A", OrgFunctions = "101,104" },
                    new { Id = 102, Number = "102", Name = "North", DocumentStatus = "B", ForbidStatus = "A", OrgFunctions = "108" }
                },
                sql = new[] { "INSERT INTO T_FA_CARD VALUES (1, 100), (2, 101), (3, 102)" }
            });
            // An entity without DocumentStatus is expected to end in a NullReferenceException
            // message.
            var noStatus = Job.Run(new { plugin = Org + "AssetOrgServiceUnAuditPlugIn", form = "ORG_Organizations", operation = "UnAudit", entities = new[] { new { Id = 100 } } });

            Assert.Equal("East组织下已存在资产卡片，请先变更卡片资产组织！", Assert.Single(result.Result.ValidationErrors).Message);
            Assert.Contains("UnAudit: 2 of 3 entities done", result.Result.Messages);
            Assert.Contains(noStatus.Result.Messages, m => m.StartsWith("NullReferenceException"));
        }

        [Fact]
        public void StopIntegrateBillRefusesABillInUseWithTheOperationsWord()
        {
            // Runs the same fixture under a given operation name. Only SAL_SaleOrder appears in
            // T_BAS_BILLMAP, so entity 1 is the bill in use.
            RunResult Run(string operation) => Job.Run(new
            {
                plugin = Org + "StopIntegrateBillStartServicePlugin",
                form = "BAS_StartIntegrateBill",
                operation,
                entities = new[]
                {
                    new { Id = 1, Bill_Id = "SAL_SaleOrder", Bill = new { Name = "Sale order" } },
                    new { Id = 2, Bill_Id = "PUR_PurchaseOrder", Bill = new { Name = "Purchase order" } }
                },
                sql = new[] { "INSERT INTO T_BAS_INTEGRATEBILLSTART (FID) VALUES (1), (2)", "INSERT INTO T_BAS_BILLMAP VALUES (1, 'SAL_SaleOrder'), (2, 'AR_Receivable')" },
                show = new[] { "SELECT FID FROM T_BAS_INTEGRATEBILLSTART" }
            });
            var deleted = Run("Delete");
            var stopped = Run("Stop");

            // The refused entity keeps its start row while entity 2's row is deleted. The message
            // embeds the bill name and a word that depends on the operation.
            Assert.Equal("Sale order对应的集成单据已经被使用，不能删除！", Assert.Single(deleted.Result.ValidationErrors).Message);
            Assert.Equal(new[] { "1" }, Rows(deleted.Show(0)));
            Assert.Equal("Sale order对应的集成单据已经被使用，不能停用！", Assert.Single(stopped.Result.ValidationErrors).Message);
        }
        /// <summary>
        /// Seeds materials 5001 and 5002, which are used by their create org 1, and 5004, which is
        /// used by org 100. The given option and service settings default to empty objects.
        /// </summary>
        private static RunResult Allocate(string service, object option = null, object settings = null, string form = "BD_Material")
        {
            return Job.Run(new
            {
                plugin = Org + service,
                form,
                ids = new[] { 5001, 5002, 5004 },
                option = option ?? new { },
                service = settings ?? new { },
                sql = new[] { "INSERT INTO T_BD_MATERIAL (FMATERIALID, FCREATEORGID, FUSEORGID) VALUES (5001, 1, 1), (5002, 1, 1), (5004, 1, 100)" }
            });
        }

        [Fact]
        public void AllocateServiceStartsTheAllocationOfTheSavedBaseData()
        {
            // The async allocation is started once, with every id in the run.
            Assert.Equal("AllocationTaskService.StartAsyncTaskAllocateOperaction formId=BD_Material ids=5001,5002,5004", Assert.Single(Allocate("BaseDataAllcocteServicePlugIn").PlatformCalls));
        }

        [Fact]
        public void AllocateSyncServiceSyncsOnlyTheDataThatItsCreatingOrgUses()
        {
            var result = Allocate("BaseDataAllcocteSyncServicePlugIn");

            // 5004 is used by org 100, not by its create org, so only 5001 and 5002 are synced.
            Assert.Equal("AllocationTaskService.StartAsyncTaskSyncOperaction formId=BD_Material ids=5001,5002", Assert.Single(result.PlatformCalls));
        }

        [Fact]
        public void AllocateServicesStartNothingWhenSkippedDisabledOrNotOnBaseData()
        {
            // Each of these four variants must start nothing: the skip option, disabled service,
            // forbidden service, or a form that is not BD_Material.
            foreach (string service in new[] { "BaseDataAllcocteServicePlugIn", "BaseDataAllcocteSyncServicePlugIn" })
            {
                Assert.Empty(Allocate(service, option: new { IsSkipAllocateService = true }).PlatformCalls);
                Assert.Empty(Allocate(service, settings: new { isEnabled = false }).PlatformCalls);
                Assert.Empty(Allocate(service, settings: new { isForbidden = true }).PlatformCalls);
                Assert.Empty(Allocate(service, form: "ORG_Organizations").PlatformCalls);
            }
        }

        /// <summary>
        /// Allocation copies from org 1: 5001 to 5011 in org 100 and to 5012 in org 101, and 5002
        /// to 5021 in org 100.
        /// </summary>
        private const string Allocated = "INSERT INTO T_ORG_BASEDATAALLOCATEENTRY (FENTRYID, FFORMID, FSOURCEID, FDESTID, FSOURCEORGID, FDESTORGID) VALUES (1, 'BD_Material', '5001', '5011', 1, 100), (2, 'BD_Material', '5001', '5012', 1, 101), (3, 'BD_Material', '5002', '5021', 1, 100)";

        /// <summary>
        /// Policy P1 on BD_Material has target org 100 flagged '1' and 101 flagged '0'. Every
        /// material starts enabled ('A').
        /// </summary>
        private static readonly string[] ForbidData =
        {
            "INSERT INTO T_ORG_BDCTRLPOLICY VALUES ('P1', 'BD_Material', 1)",
            "INSERT INTO T_ORG_BDCTRLTORGENTRY (FTORGENTRYID, FPOLICYID, FTARGETORGID, FISFORBIDDEN) VALUES (1, 'P1', 100, '1'), (2, 'P1', 101, '0')",
            "INSERT INTO T_BD_MATERIAL (FMATERIALID, FCREATEORGID, FUSEORGID, FFORBIDSTATUS) VALUES (5001, 1, 1, 'A'), (5002, 1, 1, 'A'), (5011, 1, 100, 'A'), (5012, 1, 101, 'A'), (5021, 1, 100, 'A')",
            Allocated
        };

        /// <summary>
        /// Runs the forbid plug-in with status "B" by default. It shows only the copies, those not
        /// used by org 1.
        /// </summary>
        private static RunResult Forbid(int[] ids, object option = null, string status = "B")
        {
            return Job.Run(new
            {
                plugin = Org + "BaseDataControlForbidenServicePlugIn",
                form = "BD_Material",
                operation = "Forbid",
                statusConvert = status,
                option = option ?? new { },
                ids,
                sql = ForbidData,
                show = new[] { "SELECT FMATERIALID, FFORBIDSTATUS FROM T_BD_MATERIAL WHERE FUSEORGID <> 1 ORDER BY FMATERIALID" }
            });
        }

        [Fact]
        public void ControlForbidSyncsTheStatusToTheCopiesInOrgsThatSyncForbidding()
        {
            var result = Forbid(new[] { 5001 });

            // Forbidding 5001 changes only 5011, its copy in org 100 flagged '1'. 5012 sits in org
            // 101 ('0') and 5021 is a copy of 5002, so both stay 'A'.
            Assert.Equal(new[] { "5011|B", "5012|A", "5021|A" }, Rows(result.Show(0)));
        }

        [Fact]
        public void ControlForbidLeavesASynchronousRunToTheSchedulerAndLogsAMissingStatus()
        {
            var synchronous = Forbid(new[] { 5001, 5002 }, new { Synchronous = true });
            var noStatus = Forbid(new[] { 5001 }, status: null);

            // A synchronous run changes no copy itself and records one UpdateAllocateTable call.
            // The date varies between runs, so only the prefix is compared.
            Assert.StartsWith("SyncAllocateStatus.UpdateAllocateTable formId=BD_Material ids=5001,5002 status=B date=", Assert.Single(synchronous.PlatformCalls));
            Assert.Equal(new[] { "5011|A", "5012|A", "5021|A" }, Rows(synchronous.Show(0)));
            // A missing status value produces a single error log call instead.
            Assert.StartsWith("ERROR BAS 同步分配状态", Assert.Single(noStatus.PlatformCalls));
        }

        [Fact]
        public void ControlForbidValidatorRefusesACopyThatSyncsForbiddingUnlessItsSourceGoesAlong()
        {
            // Builds the org reference the validator reads through CreateOrgFieldKey and
            // UseOrgFieldKey.
            object Unit(long id, string name) => new { Id = id, Name = name };
            // 5011 sits in East (org 100, flagged '1'), but its source 5001 is in the same run, so
            // it passes. 5012 sits in South ('0'), so it passes. 5021's source 5002 is not in the
            // run, so it is refused.
            var result = Job.Run(new
            {
                plugin = Org + "BaseDataControlForbidenValidator",
                form = "BD_Material",
                operation = "Forbid",
                properties = new { BaseDataTypeId = "BD_Material", CreateOrgFieldKey = "CreateOrgId", UseOrgFieldKey = "UseOrgId" },
                entities = new[]
                {
                    new { Id = 5001, Number = "M01", CreateOrgId = Unit(1, "HQ"), UseOrgId = Unit(1, "HQ") },
                    new { Id = 5011, Number = "M01", CreateOrgId = Unit(1, "HQ"), UseOrgId = Unit(100, "East") },
                    new { Id = 5012, Number = "M01", CreateOrgId = Unit(1, "HQ"), UseOrgId = Unit(101, "South") },
                    new { Id = 5021, Number = "M02", CreateOrgId = Unit(1, "HQ"), UseOrgId = Unit(100, "East") }
                },
                sql = ForbidData.Concat(new[] { "INSERT INTO T_META_OBJECTTYPE_L VALUES ('BD_Material', 2052, 'Material')" }).ToArray()
            });

            var error = Assert.Single(result.Result.ValidationErrors);
            Assert.Equal("在【Material】的基础资料控制策略中，组织【East】勾选了“同步禁用”，无法进行禁用/反禁用操作!", error.Message);
            // The error title is the refused entity's Number. The message takes the form name from
            // T_META_OBJECTTYPE_L and the org name from UseOrgId.
            Assert.Equal("M02", error.Title);
        }
        [Fact]
        public void StartIntegrateBillCopiesEachBillWithItsFieldsAndSavesTheStartRows()
        {
            // A copy call is expected only for entities 1 and 2, which have both Bill_Id and
            // NewFormId. Entity 2 has no field rows, so its fieldKeys is empty, and DefaultPlugin
            // does not appear in the call.
            var result = Job.Run(new
            {
                plugin = Org + "StartIntegrateBillStartServicePlugin",
                form = "BAS_StartIntegrateBill",
                operation = "Start",
                entities = new object[]
                {
                    new { Id = 1, Bill_Id = "SAL_SaleOrder", NewFormId = "k1", BAS_StartIntegrateFields = new[] { new { FieldKey = "FBillNo" }, new { FieldKey = "FDate" } } },
                    new { Id = 2, Bill_Id = "PUR_PurchaseOrder", NewFormId = "k2", DefaultPlugin = "Kingdee.K3.Collector, Kingdee.K3" },
                    new { Id = 3, BAS_StartIntegrateFields = new[] { new { FieldKey = "FBillNo" } } },
                    new { Id = 4, Bill_Id = "STK_Inventory" }
                },
                show = new[] { "SELECT FID, FBILL, FNEWFORMID FROM T_BAS_INTEGRATEBILLSTART ORDER BY FID" }
            });

            Assert.Equal(new[]
            {
                "MetaDataService.CopyAndSaveIntegratedBill billId=SAL_SaleOrder newFormId=k1 fieldKeys=FBillNo,FDate",
                "MetaDataService.CopyAndSaveIntegratedBill billId=PUR_PurchaseOrder newFormId=k2 fieldKeys="
            }, result.PlatformCalls);
            // All four start rows are saved, including 3 and 4, for which no copy was made.
            Assert.Equal(new[] { "1|SAL_SaleOrder|k1", "2|PUR_PurchaseOrder|k2", "3||", "4|STK_Inventory|" }, Rows(result.Show(0)));
        }
        /// <summary>
        /// Builds one change on SAL_SaleOrder that moves bill 1001 to org 100 and 1002 to org 101,
        /// with the org field key to use. Bill 1003 is not listed.
        /// </summary>
        private static RunResult ChangeBillOrg(string orgFieldKey)
        {
            return Job.Run(new
            {
                plugin = Org + "BillOrgChangeServiceSavePlugIn",
                form = "BOS_BillOrgChange",
                operation = "Save",
                entities = new[]
                {
                    new
                    {
                        // FStockOrgId is a control field with type 2, and FSettleOrgId has type 1
                        // with a default value of "0".
                        Id = 1,
                        Bill = new { Id = "SAL_SaleOrder" },
                        OrgFieldKey = orgFieldKey,
                        BillChangeEntity = new[]
                        {
                            new { BillId = "1001", AfterChangeOrgId = new { Id = 100 }, BillChangeSubEntity = new[] { new { BillEntryId = 1001 }, new { BillEntryId = 11 } } },
                            new { BillId = "1002", AfterChangeOrgId = new { Id = 101 }, BillChangeSubEntity = new[] { new { BillEntryId = 1002 } } }
                        },
                        BillCtrlFieldEntity = new object[] { new { FieldKey = "FStockOrgId", ControlTypeId = 2 }, new { FieldKey = "FSettleOrgId", ControlTypeId = 1, DefaultValue = "0" } }
                    }
                },
                sql = new[] { "INSERT INTO T_SAL_ORDER (FID, FBILLNO, FSALEORGID, FSETTLEORGID) VALUES (1001, 'a', 1, 1), (1002, 'b', 1, 1), (1003, 'c', 1, 1)", "INSERT INTO T_SAL_ORDERENTRY (FENTRYID, FID, FSTOCKORGID) VALUES (11, 1001, 1), (12, 1001, 1)" },
                show = new[] { "SELECT FID, FSALEORGID, FSETTLEORGID FROM T_SAL_ORDER", "SELECT FENTRYID, FSTOCKORGID FROM T_SAL_ORDERENTRY", "SELECT FBILLID, FEXCUTESTATUS FROM T_BAS_BILLORGCHANGEENTRY" }
            });
        }

        [Fact]
        public void BillOrgChangeMovesTheNamedRowsOfEachBillToItsNewOrg()
        {
            var result = ChangeBillOrg("FSaleOrgId");

            // The named header field takes each bill's new org, and FSETTLEORGID takes its default
            // of 0. Bill 1003 is untouched.
            Assert.Equal(new[] { "1001|100|0", "1002|101|0", "1003|1|1" }, Rows(result.Show(0)));
            // Entry 11 is listed under bill 1001 and moves to 100, while entry 12 is not listed
            // and stays at 1.
            Assert.Equal(new[] { "11|100", "12|1" }, Rows(result.Show(1)));
            // Each change row is marked with FEXCUTESTATUS 1.
            Assert.Equal(new[] { "1001|1", "1002|1" }, Rows(result.Show(2)));
        }

        [Fact]
        public void BillOrgChangeRefusesAChangeWithoutItsOrgFieldAndKeepsTheBills()
        {
            // With an empty org field key, the save must fail with a KDBusinessException message,
            // leave every bill unchanged, and write no change rows.
            var result = ChangeBillOrg("");

            Assert.Contains(result.Result.Messages, m => m == "KDBusinessException: 请输入组织。");
            Assert.Equal(new[] { "1001|1|1", "1002|1|1", "1003|1|1" }, Rows(result.Show(0)));
            Assert.Empty(Rows(result.Show(2)));
        }

        [Fact]
        public void BDOrgChangeMovesAllocatedBaseDataToAnOrgWithAnAuditedCopy()
        {
            // Moves 5001 and 5002 from create org 1 to org 100. 5001 has the audited copy 5011 in
            // org 100 (status C), so it moves. 5002's copy 5021 is only status B, so it stays.
            var result = Job.Run(new
            {
                plugin = Org + "BDOrgChangeServiceSavePlugIn",
                form = "BOS_BDOrgChange",
                operation = "Save",
                entities = new[]
                {
                    new
                    {
                        Id = 1, Base = new { Id = "BD_Material" }, BChangeCOrgId = new { Id = 1 },
                        ChangeBDEntity = new[] { new { Id = 1, BaseId = "5001", AfterChangeOrgId = new { Id = 100 } }, new { Id = 2, BaseId = "5002", AfterChangeOrgId = new { Id = 100 } } }
                    }
                },
                sql = new[]
                {
                    "INSERT INTO T_META_BASEDATATYPE VALUES ('BD_Material', '2')",
                    "INSERT INTO T_ORG_ORGANIZATIONS_L VALUES (100, 2052, 'East')",
                    "INSERT INTO T_BD_MATERIAL (FMATERIALID, FMASTERID, FNUMBER, FCREATEORGID, FUSEORGID, FDOCUMENTSTATUS) VALUES (5001, 5001, 'M1', 1, 1, 'C'), (5011, 5001, 'M1', 1, 100, 'C'), (5012, 5001, 'M1', 1, 101, 'C'), (5002, 5002, 'M2', 1, 1, 'C'), (5021, 5002, 'M2', 1, 100, 'B')",
                    "INSERT INTO T_BD_MATERIAL_L VALUES (5001, 2052, 'Bolt'), (5002, 2052, 'Nut')",
                    Allocated
                },
                show = new[] { "SELECT FMATERIALID, FCREATEORGID FROM T_BD_MATERIAL ORDER BY FMATERIALID", "SELECT FSOURCEID, FDESTID, FSOURCEORGID FROM T_ORG_BASEDATAALLOCATEENTRY ORDER BY FENTRYID" }
            });

            Assert.True(result.IsSuccess, result.Text);
            // Every material sharing master 5001 (5001, 5011, 5012) takes create org 100, while
            // 5002 and 5021 keep org 1.
            Assert.Equal(new[] { "5001|100", "5002|1", "5011|100", "5012|100", "5021|1" }, Rows(result.Show(0)));
            // For the moved material, the copy 5011 in org 100 becomes the allocation source with
            // source org 100. The old source 5001 becomes a destination, and 5012 is reallocated
            // from 5011. 5002's entry is unchanged.
            Assert.Equal(new[] { "5011|5001|100", "5011|5012|100", "5002|5021|1" }, Rows(result.Show(1)));
            // One operate result per change row, named by T_BD_MATERIAL_L and
            // T_ORG_ORGANIZATIONS_L names.
            Assert.Equal(new[] { "True [Bolt]已经成功变更到组织[East]下。", "False [Nut]在组织[East]下没有对应的基础资料或对应的基础资料未审核，请处理。" },
                result.Result.OperateResult.Select(r => r.SuccessStatus + " " + r.Message));
        }

        [Fact]
        public void BDOrgChangeMovesAllocatedBaseDataWhoseFormHasNoStatus()
        {
            // T_BD_BRAND is seeded without a status column. The copy 7011 in org 100 still lets
            // 7001 move, and both rows take org 100.
            var result = Job.Run(new
            {
                plugin = Org + "BDOrgChangeServiceSavePlugIn",
                form = "BOS_BDOrgChange",
                operation = "Save",
                entities = new[] { new { Id = 1, Base = new { Id = "BD_Brand" }, BChangeCOrgId = new { Id = 1 }, ChangeBDEntity = new[] { new { Id = 1, BaseId = "7001", AfterChangeOrgId = new { Id = 100 } } } } },
                sql = new[]
                {
                    "INSERT INTO T_META_BASEDATATYPE VALUES ('BD_Brand', '2')",
                    "INSERT INTO T_ORG_ORGANIZATIONS_L VALUES (100, 2052, 'East')",
                    "INSERT INTO T_BD_BRAND VALUES (7001, 7001, 'B1', 1, 1), (7011, 7001, 'B1', 1, 100)",
                    "INSERT INTO T_BD_BRAND_L VALUES (7001, 2052, 'Kd')",
                    "INSERT INTO T_ORG_BASEDATAALLOCATEENTRY (FENTRYID, FFORMID, FSOURCEID, FDESTID, FSOURCEORGID, FDESTORGID) VALUES (1, 'BD_Brand', '7001', '7011', 1, 100)"
                },
                show = new[] { "SELECT FBRANDID, FCREATEORGID FROM T_BD_BRAND ORDER BY FBRANDID" }
            });

            Assert.True(result.IsSuccess, result.Text);
            Assert.Equal(new[] { "7001|100", "7011|100" }, Rows(result.Show(0)));
            Assert.Equal("True [Kd]已经成功变更到组织[East]下。", Assert.Single(result.Result.OperateResult.Select(r => r.SuccessStatus + " " + r.Message)));
        }
    }
}
