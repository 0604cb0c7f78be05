// Stand-in for the Kingdee BOS platform: the reader of new keys, from a sequence table Z_<table> as the platform keeps them.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core
{
    public class SequenceReader
    {
        private readonly Context _ctx;

        public SequenceReader(Context ctx)
        {
            _ctx = ctx;
        }

        /// <summary>count new keys of the sequence of a table: past the keys that its table Z_&lt;table&gt; handed out,
        /// and past the table's own largest key where the table stands</summary>
        public List<T> GetSequence<T>(string tableName, int count)
        {
            return GetSequence<T>(tableName, count, "rowid", 0);
        }

        /// <summary>new keys past those that the sequence handed out, past the table's largest key in its key column, and past
        /// the given key (that of a row about to be written)</summary>
        internal List<T> GetSequence<T>(string tableName, int count, string keyColumn, long past)
        {
            string sequenceTable = "Z_" + tableName;
            DBUtils.Execute(_ctx, "CREATE TABLE IF NOT EXISTS " + sequenceTable + " (FID INTEGER PRIMARY KEY)");
            long last = Math.Max(past, DBUtils.ExecuteScalar<long>(_ctx, "SELECT IFNULL(MAX(FID), 0) FROM " + sequenceTable, 0));
            if (DBUtils.IsExistTable(_ctx, tableName))
            {
                last = Math.Max(last, DBUtils.ExecuteScalar<long>(_ctx, "SELECT IFNULL(MAX(CAST(" + keyColumn + " AS INTEGER)), 0) FROM " + tableName, 0));
            }
            DBUtils.Execute(_ctx, "INSERT INTO " + sequenceTable + " (FID) VALUES (" + (last + count) + ")");
            return Enumerable.Range(1, count).Select(i => (T)Convert.ChangeType(last + i, typeof(T))).ToList();
        }

        /// <summary>gives each entity a new key of its type's table</summary>
        public void AutoSetPrimaryKey(IEnumerable<DynamicObject> dataEntities, DynamicObjectType type)
        {
            AutoSetPrimaryKey(dataEntities, type, "rowid", 0);
        }

        /// <summary>gives each entity a new key of its type's table, past the table's largest key in the key column and past the given key</summary>
        internal void AutoSetPrimaryKey(IEnumerable<DynamicObject> dataEntities, DynamicObjectType type, string keyColumn, long past)
        {
            List<DynamicObject> entities = dataEntities.ToList();
            List<long> keys = GetSequence<long>(type.TableName, entities.Count, keyColumn, past);
            for (int i = 0; i < entities.Count; i++)
            {
                entities[i]["Id"] = keys[i];
            }
        }
    }
}
