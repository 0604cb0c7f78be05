// Stand-in for the Kingdee BOS platform: the permission and password policy services.
using System;
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Permission;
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

        /// <summary>the user caches live in the platform's servers: the stand-in reports the call</summary>
        public void ClearUserCache(Context ctx, IEnumerable<string> userIds)
        {
            Console.Error.WriteLine("PermissionService.ClearUserCache userIds={0}", string.Join(",", userIds));
        }

        public void ClearRoleCache(Context ctx, IEnumerable<string> roleIds)
        {
            Console.Error.WriteLine("PermissionService.ClearRoleCache roleIds={0}", string.Join(",", roleIds));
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
