// Stand-in for the Kingdee BOS platform: new primary keys of a table, past its largest key and past those already handed out.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core
{
    public class SequenceReader
    {
        private static readonly ConditionalWeakTable<Context, Dictionary<string, long>> Handed = new ConditionalWeakTable<Context, Dictionary<string, long>>();

        private readonly Context _ctx;

        public SequenceReader(Context ctx)
        {
            _ctx = ctx;
        }

        /// <summary>count new keys of the table (its rowid, the INTEGER PRIMARY KEY)</summary>
        public IEnumerable<T> GetSequence<T>(string tableName, int count)
        {
            Dictionary<string, long> handed = Handed.GetValue(_ctx, c => new Dictionary<string, long>(System.StringComparer.OrdinalIgnoreCase));
            long last = System.Convert.ToInt64(DBUtils.ExecuteScalar(_ctx, "SELECT IFNULL(MAX(rowid), 0) FROM " + tableName, null));
            long handedLast;
            if (handed.TryGetValue(tableName, out handedLast) && handedLast > last)
            {
                last = handedLast;
            }
            handed[tableName] = last + count;
            return Enumerable.Range(1, count).Select(i => (T)System.Convert.ChangeType(last + i, typeof(T))).ToList();
        }

        /// <summary>gives each entity a new key of its type's table</summary>
        public void AutoSetPrimaryKey(IEnumerable<DynamicObject> dataEntities, DynamicObjectType type)
        {
            List<DynamicObject> entities = dataEntities.ToList();
            List<long> keys = GetSequence<long>(type.TableName, entities.Count).ToList();
            for (int i = 0; i < entities.Count; i++)
            {
                entities[i]["Id"] = keys[i];
            }
        }
    }
}
