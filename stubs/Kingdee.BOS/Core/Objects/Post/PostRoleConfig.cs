// Stand-in for the Kingdee BOS platform: the post-role integration's settings and the application groups of a role.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Objects.Post
{
    public class PostRoleConfig
    {
        public bool IsAutoSetGroup { get; set; }
    }

    public class RoleAppGroupLink
    {
        public List<string> AppGroups { get; set; } = new List<string>();
    }
}
