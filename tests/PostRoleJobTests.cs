/*
 * Runs the post-role and role-permission plug-ins through Job.Run against SQLite rows and checks
 * the users' role rows and application groups afterwards. Each test builds its rows with Data,
 * whose first insert sets the two config flags, then calls Run with the plug-in, form, operation,
 * entities or ids, the setup SQL and the show queries. The show results come back as Show(i) in
 * the order given, and Job.Column reads one column of them as strings. Several tests run the same
 * rows again with a flag at 0 to check what the plug-in then leaves undone.
 */
using System.Linq;
using PlugInHost;
using Xunit;

namespace ServicePlugIn.Tests
{
    /// <summary>the users' roles follow their posts, their application groups follow their roles</summary>
    public class PostRoleJobTests
    {
        /// <summary>
        /// Yields one user:organization:role string per role row of a user organization, sorted, so
        /// a test compares every role grant with one array.
        /// </summary>
        private const string UserRoles = "SELECT O.FUSERID || ':' || O.FORGID || ':' || M.FROLEID R FROM T_SEC_USERORG O INNER JOIN T_SEC_USERROLEMAP M ON M.FENTITYID = O.FENTITYID ORDER BY O.FUSERID, O.FORGID, M.FROLEID";
        /// <summary>
        /// One user:groups string per user; IFNULL keeps users without groups in the list, and the
        /// order inside the string is kept, so assertions also check where new groups are placed.
        /// </summary>
        private const string AppGroups = "SELECT FUSERID || ':' || IFNULL(FAPPGROUP, '') R FROM T_SEC_USER ORDER BY FUSERID";

        /// <summary>roles 10-13; posts 5 (org 1) and 6 (org 100); persons 501 and 502 in post 5, 502 also in post 6;
        /// users 100001 (person 501), 100002 (person 502), 100003 (no person); then the test's rows</summary>
        private static string[] Data(int autoSetRole, int autoSetGroup, params string[] rows)
        {
            // The config row goes first and the test's rows last, so tests can update these rows,
            // as the UPDATE T_SEC_USER statements do. Post 7 in organization 1 has no staff row,
            // so nobody holds it; the delete and enable tests use it for the failed-log case.
            return new[]
            {
                "INSERT INTO T_BOS_POSTROLECONFIG (FISAUTOSETROLE, FISAUTOSETGROUP) VALUES (" + autoSetRole + ", " + autoSetGroup + ")",
                "INSERT INTO T_SEC_ROLE (FROLEID, FNUMBER, FNAME) VALUES (10, 'R10', '销售员'), (11, 'R11', '采购员'), (12, 'R12', '仓管员'), (13, 'R13', '会计')",
                "INSERT INTO T_ORG_POST (FPOSTID, FUSEORGID, FNAME) VALUES (5, 1, '销售岗'), (6, 100, '仓库岗'), (7, 1, '空岗')",
                "INSERT INTO T_BD_STAFF (FSTAFFID, FPERSONID, FPOSTID) VALUES (1, 501, 5), (2, 502, 5), (3, 502, 6)",
                "INSERT INTO T_SEC_USER (FUSERID, FNAME, FLINKOBJECT) VALUES (100001, '张三', 501), (100002, '李四', 502), (100003, '王五', NULL)"
            }.Concat(rows).ToArray();
        }

        private static RunResult Run(string plugin, string form, string operation, object entities, object ids, string[] sql, params string[] show)
        {
            var input = new System.Collections.Generic.Dictionary<string, object>
            {
                { "plugin", "Kingdee.BOS.App.ServicePlugIn." + plugin }, { "form", form }, { "operation", operation }, { "sql", sql }, { "show", show }
            };
            // Exactly one of the two keys is set: ids when given, otherwise entities, so delete
            // and enable tests pass ids and save tests pass entities with ids null.
            input[ids == null ? "entities" : "ids"] = ids ?? entities;
            return Job.Run(input);
        }

        [Fact]
        public void SavePostRoleMapGivesTheRolesOfANewMapAndMovesThoseOfAChangedOne()
        {
            // Entity Id 0 is a new map for post 5 in organization 1 with roles 10 and 11; Id 1
            // rewrites stored map 1 of post 6 from role 12 to 13. User 100001 (person 501) gets
            // both roles in organization 1, user 100002 adds 11 beside its 10 and trades 12 for 13
            // in organization 100, and user 100003 has no person and gets nothing.
            var result = Run("PostRule.SavePostRoleMapPlugIn", "BOS_POSTROLEMAP", "Save", new object[]
            {
                new { Id = 0, FPostId = new { Id = 5, UseOrgId_Id = 1 }, Entity = new[] { new { FRoleId_Id = 10 }, new { FRoleId_Id = 11 } } },
                new { Id = 1, FPostId = new { Id = 6, UseOrgId_Id = 100 }, Entity = new[] { new { FRoleId_Id = 13 } } }
            }, null, Data(1, 1,
                "INSERT INTO T_SEC_USERORG (FENTITYID, FUSERID, FORGID) VALUES (1, 100002, 1), (2, 100002, 100)",
                "INSERT INTO T_SEC_USERROLEMAP (FROLEMAPID, FENTITYID, FROLEID) VALUES (1, 1, 10), (2, 2, 12)",
                "INSERT INTO T_BOS_POSTROLEMAP (FID, FPOSTID) VALUES (1, 6)",
                "INSERT INTO T_BOS_POSTROLEMAPENTITY (FENTRYID, FID, FROLEID) VALUES (1, 1, 12)"),
                UserRoles, "SELECT COUNT(*) N FROM T_SEC_USERROLEMAP");

            Assert.True(result.IsSuccess, result.Text);
            Assert.Equal(new[] { "100001:1:10", "100001:1:11", "100002:1:10", "100002:1:11", "100002:100:13" }, Job.Column(result.Show(0), "R"));
            // Five rows means role 10 of user 100002 in organization 1 was not inserted a second
            // time.
            Assert.Equal(new[] { "5" }, Job.Column(result.Show(1), "N"));
        }

        [Fact]
        public void SavesRefuseAnEmptySave()
        {
            // Both save plug-ins get an empty entity array and must fail with an
            // ArgumentNullException message carrying the empty-object text.
            foreach (string plugin in new[] { "PostRule.SavePostRoleMapPlugIn", "PostRule.SaveRolePermissionPlugIn" })
            {
                var result = Run(plugin, plugin.Contains("PostRole") ? "BOS_POSTROLEMAP" : "BOS_ROLEPERMISSIONINTEGRATION", "Save", new object[0], null, Data(1, 1));
                Assert.False(result.IsSuccess);
                Assert.Contains(result.Result.Messages, m => m.StartsWith("ArgumentNullException") && m.Contains("对象为空"));
            }
        }

        [Fact]
        public void DeletePostRoleMapTakesItsRolesAwayButKeepsThoseOfOtherPostsAndOrganizations()
        {
            // Maps 1, 2 and 4 (posts 5, 6 and 7) go; map 3 of post 8, which person 502 also holds
            // in organization 1, stays. User 100001 loses roles 10 and 11; user 100002 keeps 10 in
            // organization 1 through post 8, loses 11 there, and in organization 100 loses 12 but
            // keeps 10, which no deleted map gave in that organization.
            var result = Run("PostRule.DeletePostRoleMapPlugIn", "BOS_POSTROLEMAP", "Delete", null, new[] { 1, 2, 4 }, Data(1, 1,
                "INSERT INTO T_ORG_POST (FPOSTID, FUSEORGID, FNAME) VALUES (8, 1, '销售主管岗')",
                "INSERT INTO T_BD_STAFF (FSTAFFID, FPERSONID, FPOSTID) VALUES (4, 502, 8)",
                "INSERT INTO T_SEC_USERORG (FENTITYID, FUSERID, FORGID) VALUES (1, 100001, 1), (2, 100002, 1), (3, 100002, 100)",
                "INSERT INTO T_SEC_USERROLEMAP (FROLEMAPID, FENTITYID, FROLEID) VALUES (1, 1, 10), (2, 1, 11), (3, 2, 10), (4, 2, 11), (5, 3, 10), (6, 3, 12)",
                "INSERT INTO T_BOS_POSTROLEMAP (FID, FPOSTID) VALUES (1, 5), (2, 6), (3, 8), (4, 7)",
                "INSERT INTO T_BOS_POSTROLEMAPENTITY (FENTRYID, FID, FROLEID) VALUES (1, 1, 10), (2, 1, 11), (3, 2, 12), (4, 3, 10), (5, 4, 13)"),
                UserRoles, "SELECT COUNT(*) N FROM T_SEC_USERROLEMAP");

            Assert.True(result.IsSuccess, result.Text);
            Assert.Equal(new[] { "100002:1:10", "100002:100:10" }, Job.Column(result.Show(0), "R"));
            Assert.Equal(new[] { "2" }, Job.Column(result.Show(1), "N"));
            Assert.Contains(result.PlatformCalls, c => c.EndsWith("删除岗位【仓库岗】的岗位角色映射关系:"));
            // Post 7 has no staff, so SaveUpdateLog records its deletion as failed.
            Assert.Contains("StaffPostAboutService.SaveUpdateLog operateName=删除岗位角色映射 target=岗位ID:7 result=失败 description=未找到需要修改的员工信息", result.PlatformCalls);
        }

        [Fact]
        public void UnForbiddenPostRoleMapGivesTheRolesOfTheMapsOnlyWhenRolesFollowPosts()
        {
            // Map 2 lists role 99, which has no T_SEC_ROLE row, and map 3 belongs to the empty
            // post 7.
            string[] rows =
            {
                "INSERT INTO T_SEC_USERORG (FENTITYID, FUSERID, FORGID) VALUES (1, 100002, 1)",
                "INSERT INTO T_SEC_USERROLEMAP (FROLEMAPID, FENTITYID, FROLEID) VALUES (1, 1, 10)",
                "INSERT INTO T_BOS_POSTROLEMAP (FID, FPOSTID) VALUES (1, 5), (2, 6), (3, 7)",
                "INSERT INTO T_BOS_POSTROLEMAPENTITY (FENTRYID, FID, FROLEID) VALUES (1, 1, 10), (2, 1, 11), (3, 2, 12), (4, 2, 99), (5, 3, 13)"
            };
            // Persons in post 5 get roles 10 and 11 in organization 1 and person 502 gets role 12
            // from post 6 in organization 100; role 99 does not appear and role 10 of user 100002
            // is not doubled.
            var result = Run("PostRulePermiss.UnForbiddenPostRoleMapPlugIn", "BOS_POSTROLEMAP", "Enable", null, new[] { 1, 2, 3 }, Data(1, 1, rows), UserRoles);

            Assert.True(result.IsSuccess, result.Text);
            Assert.Equal(new[] { "100001:1:10", "100001:1:11", "100002:1:10", "100002:1:11", "100002:100:12" }, Job.Column(result.Show(0), "R"));
            Assert.Contains("StaffPostAboutService.SaveUpdateLog operateName=添加岗位角色映射 target=岗位ID:7 result=失败 description=未找到需要修改的员工信息", result.PlatformCalls);

            // With FISAUTOSETROLE at 0 the role rows stay as inserted and no platform call is
            // made, not even the post 7 log.
            var off = Run("PostRulePermiss.UnForbiddenPostRoleMapPlugIn", "BOS_POSTROLEMAP", "Enable", null, new[] { 1, 2, 3 }, Data(0, 1, rows), UserRoles);
            Assert.True(off.IsSuccess, off.Text);
            Assert.Equal(new[] { "100002:1:10" }, Job.Column(off.Show(0), "R"));
            Assert.Empty(off.PlatformCalls);
        }

        [Fact]
        public void TheSaveOfAUserGivesANewRoleRowAKeyThatNoRowAboutToBeRewrittenHolds()
        {
            // 100002's organization 100 comes before organization 1, whose role row holds the largest key
            var result = Run("PostRulePermiss.UnForbiddenPostRoleMapPlugIn", "BOS_POSTROLEMAP", "Enable", null, new[] { 2 }, Data(1, 1,
                "INSERT INTO T_SEC_USERORG (FENTITYID, FUSERID, FORGID) VALUES (1, 100002, 100), (2, 100002, 1)",
                "INSERT INTO T_SEC_USERROLEMAP (FROLEMAPID, FENTITYID, FROLEID) VALUES (1, 1, 10), (2, 2, 11)",
                "INSERT INTO T_BOS_POSTROLEMAP (FID, FPOSTID) VALUES (2, 6)",
                "INSERT INTO T_BOS_POSTROLEMAPENTITY (FENTRYID, FID, FROLEID) VALUES (1, 2, 12)"), UserRoles);

            Assert.True(result.IsSuccess, result.Text);
            // User 100002's rows carry keys 1 (organization 100) and 2 (organization 1); the new
            // role 12 row must take a key neither holds, and the three rows show role 11 of
            // organization 1 surviving beside it.
            Assert.Equal(new[] { "100002:1:11", "100002:100:10", "100002:100:12" }, Job.Column(result.Show(0), "R"));
        }

        [Fact]
        public void SaveRolePermissionGivesTheNewGroupsAndTakesAwayOnlyThoseThatNoOtherRoleGrants()
        {
            // Role 10's record (Id 0) is new with CRM,SCM; record 1 of role 11 goes from SCM,FIN
            // to SCM,HR; role 12 keeps FIN. Every user starts with FIN,SCM.
            var result = Run("PostRule.SaveRolePermissionPlugIn", "BOS_ROLEPERMISSIONINTEGRATION", "Save", new object[]
            {
                new { Id = 0, FRoleId = new { Id = 10, FName = "销售员" }, FAppGroup = "CRM,SCM" },
                new { Id = 1, FRoleId = new { Id = 11, FName = "采购员" }, FAppGroup = "SCM,HR" }
            }, null, Data(1, 1,
                "UPDATE T_SEC_USER SET FAPPGROUP = 'FIN,SCM'",
                "INSERT INTO T_SEC_USERORG (FENTITYID, FUSERID, FORGID) VALUES (1, 100001, 1), (2, 100002, 1), (3, 100003, 1)",
                "INSERT INTO T_SEC_USERROLEMAP (FROLEMAPID, FENTITYID, FROLEID) VALUES (1, 1, 10), (2, 1, 11), (3, 2, 11), (4, 3, 11), (5, 3, 12)",
                "INSERT INTO T_BOS_ROLEPERMISSIONINTEGRATION (FID, FROLEID, FAPPGROUP) VALUES (1, 11, 'SCM,FIN'), (2, 12, 'FIN')"),
                AppGroups);

            Assert.True(result.IsSuccess, result.Text);
            // User 100001 (roles 10, 11) loses FIN, which neither role grants now, keeps SCM and
            // appends CRM then HR; user 100002 (role 11) ends SCM,HR; user 100003 keeps FIN
            // because role 12 still grants it.
            Assert.Equal(new[] { "100001:SCM,CRM,HR", "100002:SCM,HR", "100003:FIN,SCM,HR" }, Job.Column(result.Show(0), "R"));
        }

        [Fact]
        public void DeleteRolePermissionTakesAwayTheGroupsThatNoRemainingRoleGrantsOnlyWhenGroupsFollowRoles()
        {
            // Records 1 (role 11: SCM,HR) and 2 (role 12: FIN) are deleted, leaving role 10 with
            // SCM and role 13 with FIN.
            string[] rows =
            {
                "UPDATE T_SEC_USER SET FAPPGROUP = 'SCM,FIN,HR,OA'",
                "INSERT INTO T_SEC_USERORG (FENTITYID, FUSERID, FORGID) VALUES (1, 100001, 1), (2, 100002, 1)",
                "INSERT INTO T_SEC_USERROLEMAP (FROLEMAPID, FENTITYID, FROLEID) VALUES (1, 1, 10), (2, 1, 11), (3, 2, 11), (4, 2, 12), (5, 2, 13)",
                "INSERT INTO T_BOS_ROLEPERMISSIONINTEGRATION (FID, FROLEID, FAPPGROUP) VALUES (1, 11, 'SCM,HR'), (2, 12, 'FIN'), (3, 10, 'SCM'), (4, 13, 'FIN')"
            };
            var result = Run("PostRule.DeleteRolePermissionPlugIn", "BOS_ROLEPERMISSIONINTEGRATION", "Delete", null, new[] { 1, 2 }, Data(1, 1, rows), AppGroups);

            Assert.True(result.IsSuccess, result.Text);
            // User 100001 loses HR, keeps SCM through role 10 and FIN, which none of its roles
            // gave; user 100002 loses SCM and HR but keeps FIN through role 13; user 100003 holds
            // no role and is untouched. OA comes from no record and stays.
            Assert.Equal(new[] { "100001:SCM,FIN,OA", "100002:FIN,OA", "100003:SCM,FIN,HR,OA" }, Job.Column(result.Show(0), "R"));

            // With FISAUTOSETGROUP at 0 the groups stay as they were, yet records 1 and 2 are
            // still deleted.
            var off = Run("PostRule.DeleteRolePermissionPlugIn", "BOS_ROLEPERMISSIONINTEGRATION", "Delete", null, new[] { 1, 2 }, Data(1, 0, rows), AppGroups,
                "SELECT FID FROM T_BOS_ROLEPERMISSIONINTEGRATION ORDER BY FID");
            Assert.True(off.IsSuccess, off.Text);
            Assert.All(Job.Column(off.Show(0), "R"), r => Assert.EndsWith(":SCM,FIN,HR,OA", r));
            Assert.Equal(new[] { "3", "4" }, Job.Column(off.Show(1), "FID"));
        }

        [Fact]
        public void UnForbiddenRolePermissGivesTheGroupsToTheRolesUsersAndSaysWhenNoUserHoldsTheRole()
        {
            // User 100002 starts with no group, the others with OA; record 3 grants FIN to role
            // 13, which no user holds.
            var result = Run("PostRulePermiss.UnForbiddenRolePermissPlugIn", "BOS_ROLEPERMISSIONINTEGRATION", "Enable", null, new[] { 1, 2, 3 }, Data(1, 1,
                "UPDATE T_SEC_USER SET FAPPGROUP = 'OA' WHERE FUSERID <> 100002",
                "INSERT INTO T_SEC_USERORG (FENTITYID, FUSERID, FORGID) VALUES (1, 100001, 1), (2, 100002, 1)",
                "INSERT INTO T_SEC_USERROLEMAP (FROLEMAPID, FENTITYID, FROLEID) VALUES (1, 1, 10), (2, 2, 10), (3, 2, 11)",
                "INSERT INTO T_BOS_ROLEPERMISSIONINTEGRATION (FID, FROLEID, FAPPGROUP) VALUES (1, 10, 'CRM,SCM'), (2, 11, 'HR'), (3, 13, 'FIN')"),
                AppGroups);

            Assert.True(result.IsSuccess, result.Text);
            // Enabled groups are appended after the user's own, so user 100001 reads OA,CRM,SCM
            // and user 100003, without roles, keeps OA.
            Assert.Equal(new[] { "100001:OA,CRM,SCM", "100002:CRM,SCM,HR", "100003:OA" }, Job.Column(result.Show(0), "R"));
            Assert.Contains("StaffPostAboutService.SaveUpdateLog operateName=添加角色许可 target=角色ID:13 result=成功 description=无关联用户需要重新保存修改", result.PlatformCalls);
        }

        [Fact]
        public void RoleDeleteClearsTheRolesUsersPermissionsAndMapsAndKeepsTheRoleMapsWhenGroupsDoNotFollowRoles()
        {
            string[] rows =
            {
                "INSERT INTO T_SEC_USERORG (FENTITYID, FUSERID, FORGID) VALUES (1, 100001, 1), (2, 100002, 1)",
                "INSERT INTO T_SEC_USERROLEMAP (FROLEMAPID, FENTITYID, FROLEID) VALUES (1, 1, 10), (2, 1, 12), (3, 2, 11)",
                "INSERT INTO T_SEC_FUNCPERMISSION (FITEMID, FROLEID) VALUES (1, 10), (2, 12)",
                "INSERT INTO T_SEC_FUNCPERMISSIONENTRY (FITEMID) VALUES (1), (2)",
                "INSERT INTO T_BOS_ROLEPERMISSIONINTEGRATION (FID, FROLEID, FAPPGROUP) VALUES (1, 10, 'CRM'), (2, 11, 'HR'), (3, 12, 'FIN')",
                "INSERT INTO T_BOS_POSTROLEMAP (FID, FPOSTID) VALUES (1, 5)",
                "INSERT INTO T_BOS_POSTROLEMAPENTITY (FENTRYID, FID, FROLEID) VALUES (1, 1, 10), (2, 1, 11), (3, 1, 12)"
            };
            // Four tables read in one column with '|' rows between them: roles, user role rows,
            // function permission entries and post map entries.
            string[] show =
            {
                "SELECT FROLEID FROM T_SEC_ROLE UNION ALL SELECT '|' UNION ALL SELECT FROLEID FROM T_SEC_USERROLEMAP UNION ALL SELECT '|' UNION ALL SELECT FITEMID FROM T_SEC_FUNCPERMISSIONENTRY UNION ALL SELECT '|' UNION ALL SELECT FROLEID FROM T_BOS_POSTROLEMAPENTITY",
                "SELECT FROLEID FROM T_BOS_ROLEPERMISSIONINTEGRATION ORDER BY FID"
            };
            var result = Run("RoleManage.RoleDeletePlugIn", "SEC_Role", "Delete", null, new[] { 10, 11 }, Data(1, 1, rows), show);

            Assert.True(result.IsSuccess, result.Text);
            // Only role 12's rows and role 13 remain; entry 1 goes with role 10's permission item.
            Assert.Equal("12,13,|,12,|,2,|,12", string.Join(",", Job.Column(result.Show(0), "FROLEID")));
            Assert.Equal(new[] { "12" }, Job.Column(result.Show(1), "FROLEID"));
            Assert.Equal("PermissionService.ClearRoleCache roleIds=10,11", result.PlatformCalls[0]);

            var off = Run("RoleManage.RoleDeletePlugIn", "SEC_Role", "Delete", null, new[] { 10, 11 }, Data(1, 0, rows), show);
            Assert.True(off.IsSuccess, off.Text);
            // With FISAUTOSETGROUP at 0 the permission records of roles 10 and 11 stay.
            Assert.Equal(new[] { "10", "11", "12" }, Job.Column(off.Show(1), "FROLEID"));
        }
    }
}
