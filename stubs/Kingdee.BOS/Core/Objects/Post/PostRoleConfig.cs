// Stand-in for the Kingdee BOS platform: the post-role integration: its configuration and the links between
// persons, posts, users, roles and application groups.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Objects.Post
{
    /// <summary>whether the users' roles follow their posts, and their application groups follow their roles</summary>
    public class PostRoleConfig
    {
        public bool IsAutoSetRole { get; set; }

        public bool IsAutoSetGroup { get; set; }
    }

    /// <summary>a role that a user holds in an organization</summary>
    public class RoleInfo
    {
        public long RoleId { get; set; }

        public long OrgId { get; set; }
    }

    /// <summary>a user, the person it stands for, and the roles it holds</summary>
    public class UserRoleLink
    {
        public long Userid { get; set; }

        public string Username { get; set; }

        public long PersonId { get; set; }

        public List<RoleInfo> RoleList { get; set; }
    }

    /// <summary>a post that a person holds, its organization, and the roles that the post maps to</summary>
    public class PostRoleLink
    {
        public long PersonId { get; set; }

        public long PostId { get; set; }

        public long OrgId { get; set; }

        public List<RoleInfo> RoleList { get; set; }
    }

    /// <summary>the application groups that a role grants</summary>
    public class RoleAppGroupLink
    {
        public List<string> AppGroups { get; set; }
    }
}
