// Stand-in for the Kingdee BOS platform: dynamic password cards (T_SEC_DYNAMICPASSWORD) and the authentication server
// that keeps their clocks, outside (the stand-in reports the call).
using System;
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;

namespace Kingdee.BOS.Contracts
{
    public class DynamicPasswordInfo
    {
        public int Id { get; set; }

        public string SerialNumber { get; set; }

        public string Password { get; set; }
    }

    public class DynamicPasswordSyncResult
    {
        public bool Success { get; set; }

        public string Message { get; set; }
    }

    public interface IDynamicPasswordCardService
    {
        /// <summary>the card's binding status (A unbound, B bound) and its user</summary>
        void UpdateBindingStatus(Context ctx, int cardId, string bindingStatus, int userId);

        /// <summary>the card that the user signs in with (0: none)</summary>
        void UpdateUserDynamicPassword(Context ctx, int userId, int cardId);

        DynamicPasswordInfo GetDynamicPasswordInfo(Context ctx, int cardId);
    }

    public interface IAuthService
    {
        DynamicPasswordSyncResult SyncDynamicPasswordTime(Context ctx, DynamicPasswordInfo info);
    }
}

namespace Kingdee.BOS.App.Core
{
    public class DynamicPasswordCardService : IDynamicPasswordCardService
    {
        public void UpdateBindingStatus(Context ctx, int cardId, string bindingStatus, int userId)
        {
            DBUtils.Execute(ctx, "UPDATE T_SEC_DYNAMICPASSWORD SET FBINDINGSTATUS = @status, FUSERID = @user WHERE FID = @id", new List<SqlParam>
            {
                new SqlParam("@status", DbType.String, bindingStatus), new SqlParam("@user", DbType.Int64, userId), new SqlParam("@id", DbType.Int64, cardId)
            });
        }

        public void UpdateUserDynamicPassword(Context ctx, int userId, int cardId)
        {
            DBUtils.Execute(ctx, "UPDATE T_SEC_USER SET FDYNAMICPASSWORDID = @card WHERE FUSERID = @user", new List<SqlParam>
            {
                new SqlParam("@card", DbType.Int64, cardId), new SqlParam("@user", DbType.Int64, userId)
            });
        }

        /// <summary>the card as its row holds it; null where there is none</summary>
        public DynamicPasswordInfo GetDynamicPasswordInfo(Context ctx, int cardId)
        {
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, "SELECT FID, FSERIALNUMBER FROM T_SEC_DYNAMICPASSWORD WHERE FID = @id", new List<SqlParam> { new SqlParam("@id", DbType.Int64, cardId) }))
            {
                return reader.Read() ? new DynamicPasswordInfo { Id = DBReaderUtils.GetValue<int>(reader, 0), SerialNumber = DBReaderUtils.GetValue<string>(reader, 1) } : null;
            }
        }
    }

    public class AuthService : IAuthService
    {
        public DynamicPasswordSyncResult SyncDynamicPasswordTime(Context ctx, DynamicPasswordInfo info)
        {
            Console.Error.WriteLine("AuthService.SyncDynamicPasswordTime card={0} serial={1} password={2}", info.Id, info.SerialNumber, info.Password);
            return new DynamicPasswordSyncResult { Success = true };
        }
    }
}
