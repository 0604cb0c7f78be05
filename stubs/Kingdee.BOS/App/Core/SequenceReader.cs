// Stand-in for the Kingdee BOS platform: the reader of new keys, from a sequence table Z_<table> as the platform keeps them.
using System;
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.Core
{
    public class SequenceReader
    {
        private readonly Context _ctx;

        public SequenceReader(Context ctx)
        {
            _ctx = ctx;
        }

        /// <summary>count new keys of the sequence of a table: the identities of as many new rows of its table Z_&lt;table&gt;</summary>
        public List<T> GetSequence<T>(string tableName, int count)
        {
            string sequenceTable = "Z_" + tableName;
            DBUtils.Execute(_ctx, "CREATE TABLE IF NOT EXISTS " + sequenceTable + " (FID INTEGER PRIMARY KEY AUTOINCREMENT, FCOLUMN INTEGER)");
            List<T> keys = new List<T>();
            for (int i = 0; i < count; i++)
            {
                DataTable table = DBUtils.ExecuteDataSet(_ctx, "INSERT INTO " + sequenceTable + " (FCOLUMN) VALUES (0); SELECT last_insert_rowid()").Tables[0];
                keys.Add((T)Convert.ChangeType(table.Rows[0][0], typeof(T)));
            }
            return keys;
        }
    }
}
