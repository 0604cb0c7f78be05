// Stand-in for the Kingdee BOS platform: the staff and post service of the post-role integration, reading the
// configuration, the staff (persons in posts), the users and their roles, and the role-permission maps from the database.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Objects.Post;

namespace Kingdee.BOS.App.Core
{
    public class StaffPostAboutService : IStaffPostAboutService
    {
        /// <summary>T_BOS_POSTROLECONFIG; without a row, neither roles nor groups follow</summary>
        public PostRoleConfig GetPostRoleIntegrationConfig(Context ctx)
        {
            PostRoleConfig config = new PostRoleConfig();
            foreach (DataRow row in Rows(ctx, "SELECT FISAUTOSETROLE, FISAUTOSETGROUP FROM T_BOS_POSTROLECONFIG", new List<SqlParam>()))
            {
                config.IsAutoSetRole = Convert.ToInt32(row[0]) == 1;
                config.IsAutoSetGroup = Convert.ToInt32(row[1]) == 1;
            }
            return config;
        }

        /// <summary>the persons that hold the post (T_BD_STAFF)</summary>
        public ResultInfo<List<int>> GetPersonByPostId(Context ctx, int postId)
        {
            List<SqlParam> parameters = new List<SqlParam> { new SqlParam("@postId", DbType.Int32, postId) };
            List<int> persons = Rows(ctx, "SELECT DISTINCT FPERSONID FROM T_BD_STAFF WHERE FPOSTID = @postId ORDER BY FPERSONID", parameters)
                .Select(r => Convert.ToInt32(r[0])).ToList();
            return new ResultInfo<List<int>>(string.Empty, persons, true);
        }

        /// <summary>the users that stand for the persons (T_SEC_USER.FLINKOBJECT), with their roles</summary>
        public ResultInfo<List<UserRoleLink>> GetUserInfoBypersonID(Context ctx, List<int> personIds)
        {
            List<SqlParam> parameters = new List<SqlParam>();
            string sql = "SELECT FUSERID, FLINKOBJECT, FNAME FROM T_SEC_USER WHERE FLINKOBJECT IN (" + InList(personIds.Cast<object>(), parameters) + ") ORDER BY FUSERID";
            return new ResultInfo<List<UserRoleLink>>(string.Empty, Users(ctx, sql, parameters), true);
        }

        /// <summary>each post that the persons hold, with the post's organization and the roles that its post-role map names</summary>
        public ResultInfo<List<PostRoleLink>> GetPersonInfoByPersonId(Context ctx, List<int> personIds)
        {
            List<SqlParam> parameters = new List<SqlParam>();
            string sql = "SELECT S.FPERSONID, S.FPOSTID, P.FUSEORGID FROM T_BD_STAFF S INNER JOIN T_ORG_POST P ON P.FPOSTID = S.FPOSTID"
                + " WHERE S.FPERSONID IN (" + InList(personIds.Cast<object>(), parameters) + ") ORDER BY S.FPERSONID, S.FPOSTID";
            List<PostRoleLink> links = new List<PostRoleLink>();
            foreach (DataRow row in Rows(ctx, sql, parameters))
            {
                long orgId = Convert.ToInt64(row[2]);
                List<SqlParam> post = new List<SqlParam> { new SqlParam("@postId", DbType.Int64, row[1]) };
                links.Add(new PostRoleLink
                {
                    PersonId = Convert.ToInt64(row[0]),
                    PostId = Convert.ToInt64(row[1]),
                    OrgId = orgId,
                    RoleList = Rows(ctx, "SELECT E.FROLEID FROM T_BOS_POSTROLEMAP M INNER JOIN T_BOS_POSTROLEMAPENTITY E ON E.FID = M.FID WHERE M.FPOSTID = @postId ORDER BY E.FROLEID", post)
                        .Select(r => new RoleInfo { RoleId = Convert.ToInt64(r[0]), OrgId = orgId }).ToList()
                });
            }
            return new ResultInfo<List<PostRoleLink>>(string.Empty, links, true);
        }

        /// <summary>the roles that can be given: those that stand in T_SEC_ROLE (the stand-in keeps no organization of a role)</summary>
        public ResultInfo<List<long>> GetFiltRoleIdByOrgId(Context ctx, List<long> roleIds, long orgId)
        {
            List<SqlParam> parameters = new List<SqlParam>();
            HashSet<long> existing = new HashSet<long>(Rows(ctx, "SELECT FROLEID FROM T_SEC_ROLE WHERE FROLEID IN (" + InList(roleIds.Cast<object>(), parameters) + ")", parameters)
                .Select(r => Convert.ToInt64(r[0])));
            return new ResultInfo<List<long>>(string.Empty, roleIds.Where(existing.Contains).ToList(), true);
        }

        /// <summary>the users that hold the role in some organization</summary>
        public ResultInfo<List<long>> GetUserInfoByRoleId(Context ctx, long roleId)
        {
            List<SqlParam> parameters = new List<SqlParam> { new SqlParam("@roleId", DbType.Int64, roleId) };
            List<long> users = Rows(ctx, "SELECT DISTINCT O.FUSERID FROM T_SEC_USERORG O INNER JOIN T_SEC_USERROLEMAP M ON M.FENTITYID = O.FENTITYID WHERE M.FROLEID = @roleId ORDER BY O.FUSERID", parameters)
                .Select(r => Convert.ToInt64(r[0])).ToList();
            return new ResultInfo<List<long>>(string.Empty, users, true);
        }

        public ResultInfo<List<UserRoleLink>> GetUserInfobyUserid(Context ctx, long userId)
        {
            List<SqlParam> parameters = new List<SqlParam> { new SqlParam("@userId", DbType.Int64, userId) };
            return new ResultInfo<List<UserRoleLink>>(string.Empty, Users(ctx, "SELECT FUSERID, FLINKOBJECT, FNAME FROM T_SEC_USER WHERE FUSERID = @userId", parameters), true);
        }

        /// <summary>the application groups of each role's role-permission map (T_BOS_ROLEPERMISSIONINTEGRATION)</summary>
        public ResultInfo<List<RoleAppGroupLink>> GetGroupAppByRoleId(Context ctx, List<long> roleIds)
        {
            List<SqlParam> parameters = new List<SqlParam>();
            List<RoleAppGroupLink> groups = Rows(ctx, "SELECT FAPPGROUP FROM T_BOS_ROLEPERMISSIONINTEGRATION WHERE FROLEID IN (" + InList(roleIds.Cast<object>(), parameters) + ") ORDER BY FID", parameters)
                .Select(r => new RoleAppGroupLink { AppGroups = Convert.ToString(r[0]).Split(',', StringSplitOptions.RemoveEmptyEntries).ToList() }).ToList();
            return new ResultInfo<List<RoleAppGroupLink>>(string.Empty, groups, true);
        }

        /// <summary>the users whose application groups were set by hand, which the integration leaves alone: the stand-in keeps none</summary>
        public List<long> GetExtUesrId(Context ctx)
        {
            return new List<long>();
        }

        /// <summary>the platform's update log of the integration; the stand-in reports the entry</summary>
        public void SaveUpdateLog(Context ctx, string operateName, string regUserName, string operateResult, string description)
        {
            Console.Error.WriteLine("StaffPostAboutService.SaveUpdateLog operateName={0} target={1} result={2} description={3}", operateName, regUserName, operateResult, description);
        }

        /// <summary>the users that the query selects (FUSERID, FLINKOBJECT, FNAME), each with the roles it holds in its organizations</summary>
        private static List<UserRoleLink> Users(Context ctx, string sql, List<SqlParam> parameters)
        {
            List<UserRoleLink> users = new List<UserRoleLink>();
            foreach (DataRow row in Rows(ctx, sql, parameters))
            {
                List<SqlParam> user = new List<SqlParam> { new SqlParam("@userId", DbType.Int64, row[0]) };
                users.Add(new UserRoleLink
                {
                    Userid = Convert.ToInt64(row[0]),
                    PersonId = row[1] == DBNull.Value ? 0 : Convert.ToInt64(row[1]),
                    Username = Convert.ToString(row[2]),
                    RoleList = Rows(ctx, "SELECT M.FROLEID, O.FORGID FROM T_SEC_USERORG O INNER JOIN T_SEC_USERROLEMAP M ON M.FENTITYID = O.FENTITYID WHERE O.FUSERID = @userId ORDER BY O.FORGID, M.FROLEID", user)
                        .Select(r => new RoleInfo { RoleId = Convert.ToInt64(r[0]), OrgId = Convert.ToInt64(r[1]) }).ToList()
                });
            }
            return users;
        }

        /// <summary>a parameter for each value, named in the returned list</summary>
        private static string InList(IEnumerable<object> values, List<SqlParam> parameters)
        {
            List<string> names = new List<string>();
            foreach (object value in values)
            {
                names.Add("@v" + parameters.Count);
                parameters.Add(new SqlParam(names[names.Count - 1], DbType.Object, value));
            }
            return string.Join(",", names);
        }

        private static IEnumerable<DataRow> Rows(Context ctx, string sql, List<SqlParam> parameters)
        {
            return DBUtils.ExecuteDataSet(ctx, sql, parameters).Tables[0].Rows.Cast<DataRow>();
        }
    }
}
