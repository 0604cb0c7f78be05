// Stand-in for the Kingdee BOS platform: the Yunzhijia (KD Weibo) cloud, outside; a small working replacement that keeps
// the accounts of the session's network in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.Core.Weibo
{
    public class WeiboUser
    {
        public string Id { get; set; }

        public string Email { get; set; }

        public string Name { get; set; }

        public bool Admin { get; set; }
    }

    /// <summary>the account that the session signs in to the network with, and the network's accounts</summary>
    public class WeiboAuthInfo
    {
        public string Account { get; set; }

        internal List<WeiboUser> Users { get; } = new List<WeiboUser>();
    }

    public class KDWeiboServiceUtils
    {
        /// <summary>the signed-in account as JSON (id, email, name, admin), or "error: ..." where it is not an account of the network</summary>
        public string VerifyCredentials(WeiboAuthInfo authInfo)
        {
            WeiboUser user = Find(authInfo, authInfo.Account);
            return user == null ? "error: no account " + authInfo.Account + " in the network" : ToJson(user).ToString();
        }

        public bool VerifyMailExists(WeiboAuthInfo authInfo, string email, ref string rtnMessage)
        {
            rtnMessage = string.Empty;
            return Find(authInfo, email) != null;
        }

        /// <summary>creates the account; rtnMessage is { user, accessToken, accessTokenSecret }, or the error where the mail is taken</summary>
        public bool CreateUser(WeiboAuthInfo authInfo, string email, string userName, ref string rtnMessage)
        {
            Console.Error.WriteLine("KDWeiboServiceUtils.CreateUser email={0} name={1}", email, userName);
            if (Find(authInfo, email) != null)
            {
                rtnMessage = "error: " + email + " exists";
                return false;
            }
            WeiboUser user = new WeiboUser { Id = (authInfo.Users.Count + 1).ToString(), Email = email, Name = userName };
            authInfo.Users.Add(user);
            rtnMessage = new JSONObject
            {
                { "user", ToJson(user) },
                { "accessToken", Guid.NewGuid().ToString("N") },
                { "accessTokenSecret", Guid.NewGuid().ToString("N") }
            }.ToString();
            return true;
        }

        private static WeiboUser Find(WeiboAuthInfo authInfo, string email)
        {
            return authInfo.Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        private static JSONObject ToJson(WeiboUser user)
        {
            return new JSONObject { { "id", user.Id }, { "email", user.Email }, { "name", user.Name }, { "admin", user.Admin } };
        }
    }
}
