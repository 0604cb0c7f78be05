// Stand-in for the Kingdee BOS platform: the user registration services: the settings, the product model and the cloud's
// registered users of the session (see CloudUserStore).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.UserManager;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Objects.UserManager;
using Kingdee.BOS.ProductModel;
using Kingdee.BOS.VerificationHelper;

namespace Kingdee.BOS.Contracts
{
    public interface IUserService
    {
        UserRegConfig GetUserRegConfig(Context ctx);

        ResultInfo UpdateUserGroup(Context ctx, List<RegUserInfo> regUserInfos);

        ImportRegUserResult RegUserSyncByUserIds(Context ctx, long[] userIds);
    }

    public interface IDataCenterService
    {
        KDProduct GetProductModel(Context ctx);
    }

    public interface IUserXunTongService
    {
        UserOptionConfig GetUserOperationConfig(Context ctx);

        ResultInfo ImportUsers(Context ctx, long[] userIds, bool isUpdate);
    }
}

namespace Kingdee.BOS.App.Core
{
    public class UserService : IUserService
    {
        /// <summary>the system parameter UserRegConfig (all off where it is not set)</summary>
        public UserRegConfig GetUserRegConfig(Context ctx)
        {
            return SystemParameterService.Read<UserRegConfig>(ctx, "UserRegConfig");
        }

        /// <summary>sets the application group of the registered users among them</summary>
        public ResultInfo UpdateUserGroup(Context ctx, List<RegUserInfo> regUserInfos)
        {
            foreach (RegUserInfo info in regUserInfos)
            {
                // Only users already in the session's CloudUserStore change; an id that is not
                // there is passed over without error.
                CloudUserStore.Of(ctx).RegUsers.Where(u => u.UserID == info.UserID).ToList().ForEach(u => u.ApplicationGroup = info.ApplicationGroup);
            }
            Console.Error.WriteLine("UserService.UpdateUserGroup users={0}", string.Join(";", regUserInfos.Select(r => r.UserID + ":" + r.ApplicationGroup)));
            return new ResultInfo(string.Empty);
        }

        /// <summary>registers the users as T_SEC_USER holds them</summary>
        public ImportRegUserResult RegUserSyncByUserIds(Context ctx, long[] userIds)
        {
            List<SqlParam> parameters = new List<SqlParam> { new SqlParam("@ids", KDDbType.udt_inttable, userIds) };
            List<LoggedOnUserInfo> users = new List<LoggedOnUserInfo>();
            // Ids with no T_SEC_USER row are dropped, so RegisteredUserIds can be shorter than
            // userIds.
            foreach (DataRow row in DBUtils.ExecuteDataSet(ctx, "SELECT FUSERID, FNAME, FUSERACCOUNT, FPHONE FROM T_SEC_USER WHERE EXISTS (SELECT 1 FROM TABLE(fn_StrSplit(@ids, ',', 1)) B WHERE B.FID = T_SEC_USER.FUSERID)", parameters).Tables[0].Rows)
            {
                users.Add(new LoggedOnUserInfo { UserID = Convert.ToInt64(row[0]), UserName = Convert.ToString(row[1]), UserAccount = Convert.ToString(row[2]), Phone = Convert.ToString(row[3]), DataCenterID = ctx.DBId });
            }
            BusinessObjectUsers.RegisterUser(ctx, users);
            return new ImportRegUserResult { RegisteredUserIds = users.Select(u => u.UserID).ToList() };
        }
    }

    public class DataCenterService : IDataCenterService
    {
        /// <summary>a private cloud data center whose registered users are the session's cloud users</summary>
        public KDProduct GetProductModel(Context ctx)
        {
            return new KDProduct { K3CloudProductInstanceID = ctx.DBId, RegUsers = CloudUserStore.Of(ctx).RegUsers.ToList() };
        }
    }

    public class UserXunTongService : IUserXunTongService
    {
        public UserOptionConfig GetUserOperationConfig(Context ctx)
        {
            return SystemParameterService.Read<UserOptionConfig>(ctx, "UserOptionConfig");
        }

        public ResultInfo ImportUsers(Context ctx, long[] userIds, bool isUpdate)
        {
            // No users are imported: the ids go to standard error and the result carries an empty
            // message.
            Console.Error.WriteLine("UserXunTongService.ImportUsers userIds={0}", string.Join(",", userIds));
            return new ResultInfo(string.Empty);
        }
    }
}
