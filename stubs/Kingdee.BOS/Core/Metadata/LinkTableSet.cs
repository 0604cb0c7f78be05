// Stand-in for the Kingdee BOS platform: a bill's link tables (单据关联配置), each tied to an entity.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata
{
    public class LinkTableSet
    {
        public LinkTableSet()
        {
            LinkEntitys = new List<LinkEntity>();
        }

        public List<LinkEntity> LinkEntitys { get; }
    }

    public class LinkEntity
    {
        /// <summary>the entity whose rows the link rows belong to</summary>
        public string ParentEntityKey { get; set; }

        public string TableName { get; set; }
    }
}
