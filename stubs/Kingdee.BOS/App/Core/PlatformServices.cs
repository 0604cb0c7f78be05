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

        /// <summary>the organizations' part of the permission cache; the stand-in reports the call</summary>
        public void ClearOrganizationCache(Context ctx, List<string> orgIds)
        {
            Console.Error.WriteLine("PermissionService.ClearOrganizationCache orgIds={0}", string.Join(",", orgIds));
        }
    }

    public class PasswordPolicyService
    {
        /// <summary>the password policy keeps a user's validity date; the stand-in reports the call</summary>
        public void SetUserValidDate(Context ctx, long userId, string password, string validDate, string remark)
        {
            LoggerWithContext.Info(ctx, "PasswordPolicyService.SetUserValidDate",
                string.Format("userId={0} password={1} validDate={2} remark={3}", userId, password, validDate, remark));
        }
    }
}
