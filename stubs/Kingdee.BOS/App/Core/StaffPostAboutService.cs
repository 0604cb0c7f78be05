// Stand-in for the Kingdee BOS platform: the service of users, staff and posts.
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Objects.Post;

namespace Kingdee.BOS.App.Core
{
    public class StaffPostAboutService : IStaffPostAboutService
    {
        /// <summary>the user's row of T_SEC_USER</summary>
        public ResultInfo<List<UserRoleLink>> GetUserInfobyUserid(Context ctx, long userId)
        {
            List<UserRoleLink> users = new List<UserRoleLink>();
            List<SqlParam> parameters = new List<SqlParam> { new SqlParam("@userId", DbType.Int64, userId) };
            foreach (DataRow row in DBUtils.ExecuteDataSet(ctx, "SELECT FNAME FROM T_SEC_USER WHERE FUSERID = @userId", parameters).Tables[0].Rows)
            {
                users.Add(new UserRoleLink { Username = System.Convert.ToString(row[0]) });
            }
            return new ResultInfo<List<UserRoleLink>> { Successful = true, Result = users };
        }
    }
}
