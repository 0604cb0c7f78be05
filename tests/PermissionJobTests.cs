/*
 * Runs the permission service plug-ins through Job.Run against seeded tables and checks what they
 * write or refuse. Each test passes a plug-in name, a form, an operation, SQL that fills the
 * tables, and either entities or ids. The shared Objects rows set up roles, subsystems, objects
 * and items, and the Permissions query reads the saved grants back as sortable strings. The
 * allocation tests show the status codes: a Yes check saves 0, No saves 1, Forbid saves 2, and an
 * item with no check saves no row.
 */
using System.Data;
using System.Linq;
using PlugInHost;
using Xunit;

namespace ServicePlugIn.Tests
{
    /// <summary>the batch permission allocations, the data rule delete and the permission item delete</summary>
    public class PermissionJobTests
    {
        /// <summary>
        /// Prefix of every plug-in name; each test appends the class name to it.
        /// </summary>
        private const string Plugins = "Kingdee.BOS.App.ServicePlugIn.Permission.";

        /// <summary>roles 10 and 11; objects of BD (domain BASE), SAL and PUR (domain SCM) with their permission items;
        /// SAL_Report has no items, so it is not under permission control</summary>
        private static readonly string[] Objects =
        {
            "INSERT INTO T_SEC_ROLE (FROLEID, FNUMBER) VALUES (10, 'R10'), (11, 'R11')",
            "INSERT INTO T_META_SUBSYSTEM (FID, FTOPCLASSID) VALUES ('BD', 'BASE'), ('SAL', 'SCM'), ('PUR', 'SCM')",
            "INSERT INTO T_META_OBJECTTYPE (FID, FSUBSYSID) VALUES ('BD_Material', 'BD'), ('SAL_SaleOrder', 'SAL'), ('PUR_PurchaseOrder', 'PUR'), ('SAL_Report', 'SAL')",
            "INSERT INTO T_SEC_PERMISSIONITEM (FITEMID, FGROUPID) VALUES ('PI_VIEW', 'G_QUERY'), ('PI_EDIT', 'G_EDIT'), ('PI_AUDIT', 'G_EDIT')",
            "INSERT INTO T_SEC_PERMISSIONOBJECTENTRY (FOBJECTTYPEID, FPERMISSIONITEMID) VALUES ('BD_Material', 'PI_VIEW'), ('BD_Material', 'PI_EDIT'), "
                + "('SAL_SaleOrder', 'PI_VIEW'), ('SAL_SaleOrder', 'PI_EDIT'), ('SAL_SaleOrder', 'PI_AUDIT'), ('PUR_PurchaseOrder', 'PI_VIEW'), ('PUR_PurchaseOrder', 'PI_AUDIT')"
        };

        /// <summary>
        /// Flattens each saved grant to "role object item status", for example "10 SAL_SaleOrder
        /// PI_EDIT 2". The ORDER BY fixes the order of each expected array: by role, then object,
        /// then item as a string, so PI_AUDIT comes before PI_EDIT, which comes before PI_VIEW.
        /// </summary>
        private const string Permissions = "SELECT p.FROLEID || ' ' || p.FOBJECTTYPEID || ' ' || e.FPERMISSIONITEMID || ' ' || e.FPERMISSIONSTATUS AS P "
            + "FROM T_SEC_FUNCPERMISSION p INNER JOIN T_SEC_FUNCPERMISSIONENTRY e ON e.FITEMID = p.FITEMID ORDER BY p.FROLEID, p.FOBJECTTYPEID, e.FPERMISSIONITEMID";

        /// <summary>
        /// Builds one role entry the way the forms hold it: the id both as FRoles_Id and inside the
        /// FRoles reference, with the name under locale key 2052. The refusal messages quote this
        /// name, so a role missing from T_SEC_ROLE is still named, as role 12 is in the base test.
        /// </summary>
        private static object Role(long id, string name)
        {
            return new { FRoles_Id = id, FRoles = new { Id = id, FName = new System.Collections.Generic.Dictionary<string, string> { { "2052", name } } } };
        }

        /// <summary>
        /// Both seeded roles, for the tests that allocate to every role.
        /// </summary>
        private static readonly object[] Roles = { Role(10, "销售员"), Role(11, "采购员") };

        /// <summary>runs a batch allocation plug-in on its form with one entity, on the objects above and the extra data</summary>
        private static RunResult Allocate(string plugin, string form, object entity, params string[] sql)
        {
            // Objects runs first so that a test's extra rows, such as a stored grant, can refer to
            // its roles and objects. Permissions is the only show query, and Saved reads it back.
            return Job.Run(new
            {
                plugin = Plugins + plugin,
                form = form,
                operation = "Save",
                sql = Objects.Concat(sql).ToArray(),
                entities = new[] { entity },
                show = new[] { Permissions }
            });
        }

        /// <summary>
        /// Returns the P column of the first show query: one string per saved grant, already in the
        /// order Permissions sets.
        /// </summary>
        private static string[] Saved(RunResult result)
        {
            return Job.Column(result.Show(0), "P");
        }

        [Fact]
        public void BaseRefusesTheRolesThatAreGoneAndNamesEachOfThem()
        {
            // Calls Job.Run directly with no show query, since only the refusal is checked. Roles
            // 12 and 13 are not in T_SEC_ROLE.
            var result = Job.Run(new
            {
                plugin = Plugins + "PermissionBatchAllocateBasePlugIn",
                form = "SEC_BatchAllocateByRole",
                operation = "Save",
                sql = Objects,
                entities = new[] { new { FPerAllocateMode = 1, FRoles = new[] { Role(10, "销售员"), Role(12, "仓管员"), Role(13, "会计") } } }
            });

            Assert.False(result.IsSuccess);
            // All missing roles go into one message, in the order of the entity's roles. It starts
            // with the exception and role 12's name and ends with role 13's; role 10 exists and is
            // not named.
            string message = Assert.Single(result.Result.Messages);
            Assert.StartsWith("KDException: 名称为“仓管员”的角色不存在或者被删除。", message);
            Assert.EndsWith("名称为“会计”的角色不存在或者被删除。", message);
            Assert.DoesNotContain("销售员", message);
        }

        [Fact]
        public void TopClsGroupModeSetsTheGroupsOfEachObjectOfTheCheckedDomains()
        {
            // Mode 2 works by group. SCM is checked and BASE is not, so the objects are
            // SAL_SaleOrder and PUR_PurchaseOrder; SAL_Report has no items and gets no row.
            // G_QUERY has Yes, so PI_VIEW saves 0. G_EDIT has Forbid, so PI_EDIT and PI_AUDIT save
            // 2, but only where the object has that item, and PUR_PurchaseOrder lacks PI_EDIT. Two
            // roles times five items give ten rows.
            var result = Allocate("PermissionBatchAllocateByTopClsPlugIn", "SEC_BatchAllocateByTopCls", new
            {
                FPerAllocateMode = 2,
                FRoles = Roles,
                GroupMainEntity = new[] { new { GroupMainCheck = true, GroupMainTopCls = "SCM" }, new { GroupMainCheck = false, GroupMainTopCls = "BASE" } },
                GroupDetailEntry = new object[]
                {
                    new { GroupDetailGroupID = "G_QUERY", GroupDetailYes = true },
                    new { GroupDetailGroupID = "G_EDIT", GroupDetailYes = false, GroupDetailForbid = true }
                }
            });

            Assert.True(result.IsSuccess, result.Text);
            Assert.Equal(new[]
            {
                "10 PUR_PurchaseOrder PI_AUDIT 2", "10 PUR_PurchaseOrder PI_VIEW 0",
                "10 SAL_SaleOrder PI_AUDIT 2", "10 SAL_SaleOrder PI_EDIT 2", "10 SAL_SaleOrder PI_VIEW 0",
                "11 PUR_PurchaseOrder PI_AUDIT 2", "11 PUR_PurchaseOrder PI_VIEW 0",
                "11 SAL_SaleOrder PI_AUDIT 2", "11 SAL_SaleOrder PI_EDIT 2", "11 SAL_SaleOrder PI_VIEW 0"
            }, Saved(result));
        }

        [Fact]
        public void SubSysItemModeSetsTheCheckedItemsOnTheObjectsOfTheCheckedSubsystems()
        {
            // Mode 3 works by item on the checked subsystems SAL and BD; PUR is unchecked. PI_VIEW
            // with Yes saves 0, PI_AUDIT with No saves 1, and PI_EDIT with no check saves nothing.
            // So BD_Material gets only PI_VIEW, and SAL_SaleOrder gets PI_VIEW and PI_AUDIT: three
            // rows per role.
            var result = Allocate("PermissionBatchAllocateBySubSysPlugIn", "SEC_BatchAllocateBySubSys", new
            {
                FPerAllocateMode = 3,
                FRoles = Roles,
                ItemMainEntity = new[]
                {
                    new { ItemMainCheck = true, ItemMainSubSystemID = "SAL" }, new { ItemMainCheck = true, ItemMainSubSystemID = "BD" },
                    new { ItemMainCheck = false, ItemMainSubSystemID = "PUR" }
                },
                ItemDetailEntity = new object[]
                {
                    new { ItemDetailItemID = "PI_VIEW", ItemDetailYes = true },
                    new { ItemDetailItemID = "PI_AUDIT", ItemDetailNo = true },
                    new { ItemDetailItemID = "PI_EDIT", ItemDetailYes = false }
                }
            });

            Assert.True(result.IsSuccess, result.Text);
            Assert.Equal(new[]
            {
                "10 BD_Material PI_VIEW 0", "10 SAL_SaleOrder PI_AUDIT 1", "10 SAL_SaleOrder PI_VIEW 0",
                "11 BD_Material PI_VIEW 0", "11 SAL_SaleOrder PI_AUDIT 1", "11 SAL_SaleOrder PI_VIEW 0"
            }, Saved(result));
        }

        [Fact]
        public void ObjectAllModeSetsEveryItemOfEachObjectThatHasACheck()
        {
            // Mode 1 by object sets all items of an object to its one checked status. BD_Material
            // with Yes gives 0 on both its items, PUR_PurchaseOrder with Forbid gives 2, and
            // SAL_SaleOrder with every box false writes no row.
            var result = Allocate("PermissionBatchAllocateByObjectPlugIn", "SEC_BatchAllocateByObject", new
            {
                FPerAllocateMode = 1,
                FRoles = new[] { Role(10, "销售员") },
                AllMainEntity = new object[]
                {
                    new { AllObjectID = "BD_Material", AllYes = true },
                    new { AllObjectID = "PUR_PurchaseOrder", AllYes = false, AllForbid = true },
                    new { AllObjectID = "SAL_SaleOrder", AllYes = false, AllNo = false, AllForbid = false }
                }
            });

            Assert.True(result.IsSuccess, result.Text);
            Assert.Equal(new[]
            {
                "10 BD_Material PI_EDIT 0", "10 BD_Material PI_VIEW 0", "10 PUR_PurchaseOrder PI_AUDIT 2", "10 PUR_PurchaseOrder PI_VIEW 2"
            }, Saved(result));
        }

        [Fact]
        public void RoleAllModeSetsEveryItemOfEveryControlledObjectAndOverwritesAStoredStatus()
        {
            // AllocateStatus 0 applies to every object that has items, which gives seven rows for
            // role 11. The extra rows store PI_VIEW with status 2 on BD_Material for role 11. The
            // result holds that grant once, now with 0, so the stored entry is replaced rather
            // than duplicated.
            var result = Allocate("PermissionBatchAllocateByRolePlugIn", "SEC_BatchAllocateByRole",
                new { FPerAllocateMode = 1, AllocateStatus = 0, FRoles = new[] { Role(11, "采购员") } },
                "INSERT INTO T_SEC_FUNCPERMISSION (FITEMID, FROLEID, FOBJECTTYPEID) VALUES (1, 11, 'BD_Material')",
                "INSERT INTO T_SEC_FUNCPERMISSIONENTRY (FITEMID, FPERMISSIONITEMID, FPERMISSIONSTATUS) VALUES (1, 'PI_VIEW', '2')");

            Assert.True(result.IsSuccess, result.Text);
            Assert.Equal(new[]
            {
                "11 BD_Material PI_EDIT 0", "11 BD_Material PI_VIEW 0", "11 PUR_PurchaseOrder PI_AUDIT 0", "11 PUR_PurchaseOrder PI_VIEW 0",
                "11 SAL_SaleOrder PI_AUDIT 0", "11 SAL_SaleOrder PI_EDIT 0", "11 SAL_SaleOrder PI_VIEW 0"
            }, Saved(result));
        }

        [Fact]
        public void RoleGroupAndItemModesSetTheirItemsOnEveryControlledObject()
        {
            // Group mode with G_EDIT set to No: every object's PI_EDIT and PI_AUDIT get 1,
            // wherever the object has them.
            var byGroup = Allocate("PermissionBatchAllocateByRolePlugIn", "SEC_BatchAllocateByRole", new
            {
                FPerAllocateMode = 2,
                FRoles = new[] { Role(10, "销售员") },
                GroupEntity = new[] { new { GroupID = "G_EDIT", GroupNo = true } }
            });
            Assert.True(byGroup.IsSuccess, byGroup.Text);
            Assert.Equal(new[] { "10 BD_Material PI_EDIT 1", "10 PUR_PurchaseOrder PI_AUDIT 1", "10 SAL_SaleOrder PI_AUDIT 1", "10 SAL_SaleOrder PI_EDIT 1" }, Saved(byGroup));

            // PI_AUDIT appears twice, first with Forbid and then with Yes. The status saved on
            // both objects that have it is 2.
            var byItem = Allocate("PermissionBatchAllocateByRolePlugIn", "SEC_BatchAllocateByRole", new
            {
                FPerAllocateMode = 3,
                FRoles = new[] { Role(10, "销售员") },
                ItemEntry = new object[] { new { ItemID = "PI_AUDIT", ItemForbid = true }, new { ItemID = "PI_AUDIT", ItemYes = true } }
            });
            Assert.True(byItem.IsSuccess, byItem.Text);
            Assert.Equal(new[] { "10 PUR_PurchaseOrder PI_AUDIT 2", "10 SAL_SaleOrder PI_AUDIT 2" }, Saved(byItem));
        }

        [Fact]
        public void AnAllocationWithARoleThatIsGoneWritesNothing()
        {
            // Role 14 is missing while role 10 exists; the failure must leave no grant of role 10
            // either.
            var result = Allocate("PermissionBatchAllocateByTopClsPlugIn", "SEC_BatchAllocateByTopCls", new
            {
                FPerAllocateMode = 1,
                FRoles = new[] { Role(10, "销售员"), Role(14, "出纳") },
                AllMainEntity = new[] { new { AllTopClassID = "SCM", AllYes = true } }
            });

            Assert.False(result.IsSuccess);
            Assert.Equal("KDException: 名称为“出纳”的角色不存在或者被删除。", Assert.Single(result.Result.Messages));
            Assert.Empty(Saved(result));
            // rolled back: no entity is reported done
            Assert.Empty(result.Result.OperateResult);
        }

        [Fact]
        public void DataRuleDeleteRefusesTheRulesThatAStandingRoleUses()
        {
            // Deletes four rules. DR02 is used by a grant entry of role 10, and DR04 by a
            // base-data rule entry of item 1, which belongs to role 10, so both are refused. DR03
            // is used only by role 99, which is absent from T_SEC_ROLE, so it is deleted along
            // with the unused DR01. DR05 was not asked for and stays.
            var result = Job.Run(new
            {
                plugin = Plugins + "DataRuleDeletePlugIn",
                form = "SEC_DataRule",
                operation = "Delete",
                ids = new[] { "DR01", "DR02", "DR03", "DR04" },
                sql = new[]
                {
                    "INSERT INTO T_SEC_ROLE (FROLEID, FNUMBER) VALUES (10, 'R10')",
                    "INSERT INTO T_SEC_DATARULE (FITEMID, FNUMBER) VALUES ('DR01', 'SAL001'), ('DR02', 'SAL002'), ('DR03', 'PUR001'), ('DR04', 'PUR002'), ('DR05', 'PUR003')",
                    // DR03 is used by role 99, which is gone
                    "INSERT INTO T_SEC_FUNCPERMISSION (FITEMID, FROLEID, FOBJECTTYPEID) VALUES (1, 10, 'SAL_SaleOrder'), (2, 99, 'PUR_PurchaseOrder')",
                    "INSERT INTO T_SEC_FUNCPERMISSIONENTRY (FITEMID, FPERMISSIONITEMID, FPERMISSIONSTATUS, FDATARULE) VALUES (1, 'PI_VIEW', '0', 'DR02'), (2, 'PI_VIEW', '0', 'DR03')",
                    "INSERT INTO T_SEC_FUNCPERBASEDATARULEENTRY (FITEMID, FDATARULEID) VALUES (1, 'DR04')"
                },
                show = new[] { "SELECT FITEMID FROM T_SEC_DATARULE ORDER BY FITEMID" }
            });

            Assert.True(result.IsSuccess, result.Text);
            // Each refusal is a validation error that carries the rule's id as BillPKID and its
            // number as Title, in request order.
            Assert.Equal(new[] { "DR02", "DR04" }, result.Result.ValidationErrors.Select(e => e.BillPKID));
            Assert.Equal(new[] { "SAL002", "PUR002" }, result.Result.ValidationErrors.Select(e => e.Title));
            Assert.Equal("检测到系统中编码为“PUR002”的数据规则已被引用，不能删除！可以点“查看角色”查看引用情况", result.Result.ValidationErrors[1].Message);
            Assert.Contains("Delete: 2 of 4 entities done", result.Result.Messages);
            Assert.Equal(new[] { "DR02", "DR04", "DR05" }, Job.Column(result.Show(0), "FITEMID"));
        }

        private static RunResult DeleteItems(params string[] ids)
        {
            // Skip(3) keeps only the permission items and their object entries; roles, subsystems
            // and object types are not needed. The prerequisites form a loop: PI_EDIT needs
            // PI_VIEW, PI_AUDIT needs PI_EDIT, and PI_VIEW needs PI_AUDIT. The three show queries
            // read back the prerequisites, the grant entries and the object items.
            return Job.Run(new
            {
                plugin = Plugins + "PermissionItemDeletePlugIn",
                form = "SEC_PermissionItem",
                operation = "Delete",
                ids = ids,
                sql = Objects.Skip(3).Concat(new[]
                {
                    "INSERT INTO T_SEC_PERMISSIONITEMENTRY (FITEMID, FPREPERITEMID) VALUES ('PI_EDIT', 'PI_VIEW'), ('PI_AUDIT', 'PI_EDIT'), ('PI_VIEW', 'PI_AUDIT')",
                    "INSERT INTO T_SEC_FUNCPERMISSION (FITEMID, FROLEID, FOBJECTTYPEID) VALUES (1, 10, 'SAL_SaleOrder')",
                    "INSERT INTO T_SEC_FUNCPERMISSIONENTRY (FITEMID, FPERMISSIONITEMID, FPERMISSIONSTATUS) VALUES (1, 'PI_VIEW', '0'), (1, 'PI_EDIT', '0'), (1, 'PI_AUDIT', '2')"
                }).ToArray(),
                show = new[]
                {
                    "SELECT FITEMID || '>' || FPREPERITEMID AS P FROM T_SEC_PERMISSIONITEMENTRY ORDER BY FENTRYID",
                    "SELECT FPERMISSIONITEMID AS P FROM T_SEC_FUNCPERMISSIONENTRY ORDER BY FENTRYID",
                    "SELECT DISTINCT FPERMISSIONITEMID AS P FROM T_SEC_PERMISSIONOBJECTENTRY ORDER BY FPERMISSIONITEMID"
                }
            });
        }

        [Fact]
        public void PermissionItemDeleteRemovesTheItemsFromPermissionsObjectsAndPrerequisites()
        {
            var result = DeleteItems("PI_EDIT", "PI_AUDIT");

            Assert.True(result.IsSuccess, result.Text);
            // Every prerequisite row names PI_EDIT or PI_AUDIT on one side, so all three go. That
            // includes PI_VIEW>PI_AUDIT, where the deleted item is the prerequisite.
            Assert.Empty(Job.Column(result.Show(0), "P"));
            Assert.Equal(new[] { "PI_VIEW" }, Job.Column(result.Show(1), "P"));
            Assert.Equal(new[] { "PI_VIEW" }, Job.Column(result.Show(2), "P"));
        }

        [Fact]
        public void PermissionItemDeleteOfAnUnknownItemLeavesEverything()
        {
            // An id with no item loads no entity, so the count is 0 of 0 and the operation still
            // succeeds.
            var result = DeleteItems("PI_NONE");

            Assert.True(result.IsSuccess, result.Text);
            Assert.Contains("Delete: 0 of 0 entities done", result.Result.Messages);
            Assert.Equal(new[] { "PI_EDIT>PI_VIEW", "PI_AUDIT>PI_EDIT", "PI_VIEW>PI_AUDIT" }, Job.Column(result.Show(0), "P"));
            // All three grant entries of role 10 remain.
            Assert.Equal(3, result.Show(1).Rows.Count);
        }
    }
}
