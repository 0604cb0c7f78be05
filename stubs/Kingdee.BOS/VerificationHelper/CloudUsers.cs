// Stand-in for the Kingdee BOS platform: the product's cloud user registration, outside; a small working replacement that
// keeps the registered users of a session in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.UserManager;

namespace Kingdee.BOS.VerificationHelper
{
    /// <summary>the users registered with the cloud during one session, and the accounts of its Yunzhijia network</summary>
    internal class CloudUserStore
    {
        private static readonly ConditionalWeakTable<Context, CloudUserStore> Stores = new ConditionalWeakTable<Context, CloudUserStore>();

        internal List<LoggedOnUserInfo> RegUsers { get; } = new List<LoggedOnUserInfo>();

        internal static CloudUserStore Of(Context ctx)
        {
            return Stores.GetValue(ctx, c => new CloudUserStore());
        }

        /// <summary>what the cloud holds before the session: { "regUsers": [LoggedOnUserInfo...], "weiboUsers": [WeiboUser...] }</summary>
        internal static void Seed(Context ctx, string json)
        {
            JsonSerializerOptions options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                JsonElement users;
                if (document.RootElement.TryGetProperty("regUsers", out users))
                {
                    Of(ctx).RegUsers.AddRange(users.Deserialize<List<LoggedOnUserInfo>>(options));
                }
                if (document.RootElement.TryGetProperty("weiboUsers", out users))
                {
                    ctx.WeiboAuthInfo.Users.AddRange(users.Deserialize<List<Kingdee.BOS.Core.Weibo.WeiboUser>>(options));
                }
            }
        }
    }

    public static class BusinessObjectUsers
    {
        /// <summary>registers the users, replacing those of the same user id</summary>
        public static ResultInfo RegisterUser(Context ctx, List<LoggedOnUserInfo> users)
        {
            List<LoggedOnUserInfo> regUsers = CloudUserStore.Of(ctx).RegUsers;
            foreach (LoggedOnUserInfo user in users)
            {
                regUsers.RemoveAll(u => u.UserID == user.UserID);
                regUsers.Add(user);
            }
            Console.Error.WriteLine("BusinessObjectUsers.RegisterUser users={0}", string.Join(";", users.Select(u => u.UserID + ":" + u.UserName + ":" + u.ApplicationGroup)));
            return new ResultInfo(string.Empty);
        }

        /// <summary>removes the registered users among the ids; a user that is not registered fails the call</summary>
        public static ResultInfo RemoveRegUser(Context ctx, string tenantId, string dataCenterId, long[] userIds)
        {
            List<LoggedOnUserInfo> regUsers = CloudUserStore.Of(ctx).RegUsers;
            long[] missing = userIds.Where(id => !regUsers.Any(u => u.UserID == id)).ToArray();
            regUsers.RemoveAll(u => userIds.Contains(u.UserID));
            Console.Error.WriteLine("BusinessObjectUsers.RemoveRegUser tenant={0} dataCenter={1} userIds={2} notRegistered={3}", tenantId, dataCenterId, string.Join(",", userIds), string.Join(",", missing));
            return new ResultInfo(missing.Length == 0 ? "" : "not registered: " + string.Join(",", missing), missing.Length == 0);
        }
    }

    public static class RegUserHelper
    {
        /// <summary>the users of records "passport,name,name,account,,groups,,phone or mail;" (groups split by |)</summary>
        public static IEnumerable<LoggedOnUserInfo> GetRegUsers(string regEx, string productInstanceId, string productId)
        {
            foreach (string record in regEx.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = record.Split(',');
                yield return new LoggedOnUserInfo
                {
                    KDPassportId = parts[0],
                    UserName = parts[1],
                    UserAccount = parts[3],
                    ApplicationGroup = parts[5].Replace('|', ','),
                    Phone = parts[7]
                };
            }
        }
    }

    public static class ProductModelContainerFactory
    {
        public static ProductModelContainer TryGetCurrent(Context ctx)
        {
            return new ProductModelContainer();
        }
    }

    public class ProductModelContainer
    {
        /// <summary>the product model is read anew from the cloud on each call: the stand-in reports the call</summary>
        public void SyncKDProduct(Context ctx)
        {
            Console.Error.WriteLine("ProductModelContainer.SyncKDProduct regUsers={0}", CloudUserStore.Of(ctx).RegUsers.Count);
        }
    }
}
