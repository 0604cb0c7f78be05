// Stand-in for the Kingdee BOS platform: the base data service.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core
{
    /// <summary>caches (reported on standard error), the file server address, and the level rows of form groups
    /// (T_BAS_FORMGROUPLEVEL: each group with each of its ancestors)</summary>
    public class BusinessDataService : IBusinessDataService
    {
        public void ClearCache(Context ctx, DynamicObjectType dt, IEnumerable<object> pkValues)
        {
            Console.Error.WriteLine("BusinessDataService.ClearCache type={0} table={1} ids={2}", dt.Name, dt.TableName, string.Join(",", pkValues));
        }

        /// <summary>the address of the default file server (T_BAS_FILESERVERURL), empty where none is set</summary>
        public string GetFileServerUrl(Context ctx)
        {
            return DBUtils.ExecuteScalar<string>(ctx, "SELECT FURL FROM T_BAS_FILESERVERURL ORDER BY FISDEFAULT DESC, FID", string.Empty);
        }

        /// <summary>rebuilds the level rows of the group: one for the group itself (level 0) and one for each ancestor
        /// through the group table's FPARENTID, with its distance</summary>
        public void UpdateFormGroupLevelByGroupId(Context ctx, string groupTable, string groupId)
        {
            DeleteFormGroupLevelByGroupId(ctx, groupTable, new object[] { groupId });
            List<object> visited = new List<object>();
            object current = groupId;
            while (current != null && !visited.Any(v => Convert.ToString(v) == Convert.ToString(current)))
            {
                DBUtils.Execute(ctx, "INSERT INTO T_BAS_FORMGROUPLEVEL (FGROUPTABLE, FGROUPID, FPARENTID, FLEVEL) VALUES (@table, @group, @parent, @level)",
                    new List<SqlParam>
                    {
                        new SqlParam("@table", DbType.String, groupTable), new SqlParam("@group", DbType.Int64, Convert.ToInt64(groupId)),
                        new SqlParam("@parent", DbType.Int64, Convert.ToInt64(current)), new SqlParam("@level", DbType.Int32, visited.Count)
                    });
                visited.Add(current);
                object parent = DBUtils.ExecuteScalar<object>(ctx, string.Format("SELECT FPARENTID FROM {0} WHERE FID = @id", groupTable), null,
                    new SqlParam("@id", DbType.Int64, Convert.ToInt64(current)));
                current = parent == null || Convert.ToInt64(parent) == 0 ? null : parent;
            }
        }

        /// <summary>deletes the level rows of the groups; an item may itself be a list of group ids</summary>
        public void DeleteFormGroupLevelByGroupId(Context ctx, string groupTable, object[] groupIds)
        {
            List<object> ids = groupIds.SelectMany(id => id is IEnumerable && !(id is string) ? ((IEnumerable)id).Cast<object>() : new[] { id }).ToList();
            List<SqlParam> parameters = ids.Select((id, i) => new SqlParam("@id" + i, DbType.Int64, Convert.ToInt64(id))).ToList();
            parameters.Add(new SqlParam("@table", DbType.String, groupTable));
            DBUtils.Execute(ctx, string.Format("DELETE FROM T_BAS_FORMGROUPLEVEL WHERE FGROUPTABLE = @table AND FGROUPID IN ({0})",
                string.Join(",", parameters.Take(ids.Count).Select(p => p.Name))), parameters);
        }
    }
}
