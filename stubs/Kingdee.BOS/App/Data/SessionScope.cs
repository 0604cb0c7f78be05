// Stand-in for the Kingdee BOS platform: the scope of a report's session tables, dropped when it ends.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Data
{
    public sealed class SessionScope : IDisposable
    {
        [ThreadStatic]
        private static SessionScope _current;

        private readonly SessionScope _outer;

        private readonly List<KeyValuePair<Context, string>> _tables = new List<KeyValuePair<Context, string>>();

        public SessionScope()
        {
            _outer = _current;
            _current = this;
        }

        /// <summary>a session table created in the current scope, to drop at its end</summary>
        internal static void Register(Context ctx, string tableName)
        {
            if (_current != null)
            {
                _current._tables.Add(new KeyValuePair<Context, string>(ctx, tableName));
            }
        }

        public void Dispose()
        {
            foreach (KeyValuePair<Context, string> table in _tables)
            {
                DBUtils.Execute(table.Key, "DROP TABLE IF EXISTS " + table.Value);
            }
            _current = _outer;
        }
    }
}
