// Stand-in for the Kingdee BOS platform: the user management's settings and the cloud's registered users.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.UserManager
{
    /// <summary>a user registered with the product's cloud</summary>
    public class LoggedOnUserInfo
    {
        public long UserID { get; set; }

        public string UserName { get; set; }

        public string UserAccount { get; set; }

        public string Phone { get; set; } = string.Empty;

        public string KDPassportId { get; set; } = string.Empty;

        public string ApplicationGroup { get; set; } = string.Empty;

        public string DataCenterID { get; set; }
    }

    public class RegUserInfo
    {
        public long UserID { get; set; }

        public string ApplicationGroup { get; set; }
    }

    public class ImportRegUserResult
    {
        public List<long> RegisteredUserIds { get; set; } = new List<long>();
    }

    /// <summary>the enterprise mailbox: the suffix of its addresses</summary>
    public class EnterpriseMB
    {
        public string Email { get; set; }
    }

    public class UserOptionConfig
    {
        public bool UserPhoneEncry { get; set; }
    }

    /// <summary>the password policy, read from its parameter object (form SEC_PasswordPolicy)</summary>
    public class PasswordPolicy
    {
        public PasswordPolicy(DynamicObject policy)
        {
            EnableValid = Convert.ToBoolean(policy["EnableValid"]);
            EnableModify = Convert.ToBoolean(policy["EnableModify"]);
            ValidDays = Convert.ToInt32(policy["ValidDays"]);
            ModifyDays = Convert.ToInt32(policy["ModifyDays"]);
        }

        public bool EnableValid { get; }

        public bool EnableModify { get; }

        public int ValidDays { get; }

        public int ModifyDays { get; }
    }
}
