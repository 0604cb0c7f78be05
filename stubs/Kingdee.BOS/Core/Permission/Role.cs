// Stand-in for the Kingdee BOS platform: a role as the permission service checks it.
namespace Kingdee.BOS.Core.Permission
{
    public class Role
    {
        public long Id { get; set; }

        public string Name { get; set; }

        /// <summary>the role no longer stands in T_SEC_ROLE</summary>
        public bool IsDeleted { get; set; }
    }
}
