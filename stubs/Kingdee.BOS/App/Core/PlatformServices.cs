// Stand-in for the Kingdee BOS platform: the permission and password policy services.
using System;
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using System.Linq;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Permission.Objects;
using Kingdee.BOS.Log;

namespace Kingdee.BOS.App.Core
{
    public class PermissionService : IPermissionService
    {
        /// <summary>the administrator's user id; the reports count the users above it as the business users</summary>
        public const long AdministratorId = 16394;

        public List<UserType> AbtainUserType(Context ctx)
        {
            return new List<UserType> { ctx.UserId == AdministratorId ? UserType.Admin : UserType.Normal };
        }

        /// <summary>the organizations that the user belongs to (T_SEC_USERORG)</summary>
        public List<Organization> GetUserAdminOrg(Context ctx)
        {
            List<SqlParam> parameters = new List<SqlParam> { new SqlParam("@userId", DbType.Int64, ctx.UserId) };
            List<Organization> orgs = new List<Organization>();
            foreach (DataRow row in DBUtils.ExecuteDataSet(ctx, "SELECT FORGID FROM T_SEC_USERORG WHERE FUSERID = @userId ORDER BY FORGID", parameters).Tables[0].Rows)
            {
                orgs.Add(new Organization { Id = Convert.ToInt64(row[0]) });
            }
            return orgs;
        }

        /// <summary>the roles as given, each marked deleted where it no longer stands in T_SEC_ROLE</summary>
        public List<Role> GetRoleInfo(Context ctx, Role[] roles)
        {
            List<Role> result = new List<Role>();
            foreach (Role role in roles)
            {
                List<SqlParam> parameters = new List<SqlParam> { new SqlParam("@roleId", DbType.Int64, role.Id) };
                bool stands = DBUtils.ExecuteDataSet(ctx, "SELECT FROLEID FROM T_SEC_ROLE WHERE FROLEID = @roleId", parameters).Tables[0].Rows.Count > 0;
                result.Add(new Role { Id = role.Id, Name = role.Name, IsDeleted = !stands });
            }
            return result;
        }

        /// <summary>the filters (T_SEC_DATARULE) of the data rules that the user's roles, in the isolation organizations
        /// where given, set on the form's permission items; joined with OR, empty where none applies</summary>
        public DataRuleFilterObject LoadDataRuleFilter(Context ctx, DataRuleFilterParamenter paramenter)
        {
            List<SqlParam> parameters = new List<SqlParam> { new SqlParam("@userId", DbType.Int64, paramenter.UserId), new SqlParam("@formId", DbType.String, paramenter.FormId) };
            string orgs = paramenter.IsEnabledIsolateOrgIds && paramenter.bzIsolateOrgIds != null && paramenter.bzIsolateOrgIds.Count > 0
                ? " AND uo.FORGID IN (" + string.Join(",", paramenter.bzIsolateOrgIds) + ")" : "";
            string sql = @"SELECT DISTINCT d.FFILTERSTRING FROM T_SEC_USERORG uo
INNER JOIN T_SEC_USERROLEMAP m ON m.FENTITYID = uo.FENTITYID
INNER JOIN T_SEC_FUNCPERMISSION p ON p.FROLEID = m.FROLEID AND p.FOBJECTTYPEID = @formId
INNER JOIN T_SEC_FUNCPERMISSIONENTRY e ON e.FITEMID = p.FITEMID
INNER JOIN T_SEC_DATARULE d ON d.FITEMID = e.FDATARULE
WHERE uo.FUSERID = @userId AND d.FFILTERSTRING <> ''" + orgs + " ORDER BY d.FFILTERSTRING";
            List<string> filters = DBUtils.ExecuteDataSet(ctx, sql, parameters).Tables[0].Rows.Cast<DataRow>().Select(r => "(" + r[0] + ")").ToList();
            return new DataRuleFilterObject { FilterString = string.Join(" OR ", filters) };
        }

        /// <summary>passed where a role of the user grants the permission item on the form ('0') and none forbids it ('2')</summary>
        public PermissionAuthResult FuncPermissionAuth(Context ctx, BusinessObject businessObject, string permissionItemId)
        {
            List<SqlParam> parameters = new List<SqlParam>
            {
                new SqlParam("@userId", DbType.Int64, businessObject.UserId),
                new SqlParam("@formId", DbType.String, businessObject.Id),
                new SqlParam("@itemId", DbType.String, permissionItemId)
            };
            string sql = @"SELECT DISTINCT e.FPERMISSIONSTATUS FROM T_SEC_USERORG uo
INNER JOIN T_SEC_USERROLEMAP m ON m.FENTITYID = uo.FENTITYID
INNER JOIN T_SEC_FUNCPERMISSION p ON p.FROLEID = m.FROLEID AND p.FOBJECTTYPEID = @formId
INNER JOIN T_SEC_FUNCPERMISSIONENTRY e ON e.FITEMID = p.FITEMID AND e.FPERMISSIONITEMID = @itemId
WHERE uo.FUSERID = @userId";
            List<string> states = DBUtils.ExecuteDataSet(ctx, sql, parameters).Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToString(r[0])).ToList();
            return new PermissionAuthResult { Passed = states.Contains("0") && !states.Contains("2") };
        }

        /// <summary>the platform's role cache is not kept here; the stand-in reports the call</summary>
        public void ClearRoleCache(Context ctx, List<string> roleIds)
        {
            Console.Error.WriteLine("PermissionService.ClearRoleCache roleIds={0}", string.Join(",", roleIds));
        }

        /// <summary>the organizations' part of the permission cache; the stand-in reports the call</summary>
        public void ClearOrganizationCache(Context ctx, List<string> orgIds)
        {
            Console.Error.WriteLine("PermissionService.ClearOrganizationCache orgIds={0}", string.Join(",", orgIds));
        }

        /// <summary>the user caches live in the platform's servers: the stand-in reports the call</summary>
        public void ClearUserCache(Context ctx, IEnumerable<string> userIds)
        {
            Console.Error.WriteLine("PermissionService.ClearUserCache userIds={0}", string.Join(",", userIds));
        }
    }

    public class PasswordPolicyService : IPasswordPolicyService
    {
        /// <summary>the default password of the saved password policy (its DefaultPwd); empty where none is saved</summary>
        public string GetPolicyDefaultPwd(Context ctx)
        {
            Kingdee.BOS.Orm.DataEntity.DynamicObject policy = new SystemParameterService().GetParamter(ctx, 0, 0, "SEC_PasswordPolicy", string.Empty, 0) as Kingdee.BOS.Orm.DataEntity.DynamicObject;
            return policy == null ? string.Empty : Convert.ToString(policy["DefaultPwd"]);
        }

        /// <summary>the password policy keeps a user's validity date; the stand-in reports the call</summary>
        public void SetUserValidDate(Context ctx, long userId, string password, string validDate, string remark)
        {
            LoggerWithContext.Info(ctx, "PasswordPolicyService.SetUserValidDate",
                string.Format("userId={0} password={1} validDate={2} remark={3}", userId, password, validDate, remark));
        }
    }
}
