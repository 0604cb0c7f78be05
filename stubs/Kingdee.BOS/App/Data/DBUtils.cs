// Stand-in for the Kingdee BOS platform: runs every statement for real on the Context's SQLite connection.
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Microsoft.Data.Sqlite;

namespace Kingdee.BOS.App.Data
{
    public class SqlObject
    {
        public SqlObject(string sql, SqlParam param)
        {
            Sql = sql;
            Param = new List<SqlParam> { param };
        }

        public SqlObject(string sql, List<SqlParam> param)
        {
            Sql = sql;
            Param = param;
        }

        public string Sql { get; }

        public List<SqlParam> Param { get; }
    }

    public static class DBUtils
    {
        public static int Execute(Context ctx, string strSQL)
        {
            return Execute(ctx, strSQL, (List<SqlParam>)null);
        }

        public static int Execute(Context ctx, string strSQL, List<SqlParam> paramList)
        {
            using (SqliteCommand command = CreateCommand(ctx, strSQL, paramList))
            {
                return command.ExecuteNonQuery();
            }
        }

        public static int Execute(Context ctx, string strSQL, params SqlParam[] paramList)
        {
            return Execute(ctx, strSQL, new List<SqlParam>(paramList ?? new SqlParam[0]));
        }

        public static int Execute(Context ctx, string strSQL, IList<SqlParam> paramList)
        {
            return Execute(ctx, strSQL, new List<SqlParam>(paramList));
        }

        /// <summary>the first value of the first row, or the default where there is none</summary>
        public static T ExecuteScalar<T>(Context ctx, string strSQL, T defaultValue, params SqlParam[] paramList)
        {
            object value = ExecuteScalar(ctx, strSQL, new List<SqlParam>(paramList ?? new SqlParam[0]));
            return value == null ? defaultValue : (T)System.Convert.ChangeType(value, typeof(T));
        }

        /// <summary>runs the statements one by one (the batch size only splits the work on the real platform)</summary>
        public static void ExecuteBatch(Context ctx, List<string> sqlList, int batchSize)
        {
            foreach (string sql in sqlList)
            {
                Execute(ctx, sql);
            }
        }

        /// <summary>a statement with a time limit in seconds, which SQLite does not need</summary>
        public static int ExecuteWithTime(Context ctx, string strSQL, List<SqlParam> paramList, int timeout)
        {
            return Execute(ctx, strSQL, paramList);
        }

        /// <summary>creates a session table of these columns under a name of its own, dropped at the end of the SessionScope</summary>
        public static string CreateSessionTemplateTable(Context ctx, string tableName, string columnsSql)
        {
            string name = tableName + "_" + System.Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant();
            Execute(ctx, "CREATE TABLE " + name + columnsSql);
            SessionScope.Register(ctx, name);
            return name;
        }

        public static void CreateSessionTemplateTableIndex(Context ctx, string indexSql)
        {
            Execute(ctx, indexSql);
        }

        /// <summary>inserts the rows of the table into the database table of its TableName</summary>
        public static void BulkCopy(Context ctx, DataTable dt, bool isCheckKey = false)
        {
            List<string> columns = new List<string>();
            foreach (DataColumn column in dt.Columns)
            {
                columns.Add(column.ColumnName);
            }
            string sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", dt.TableName, string.Join(",", columns), string.Join(",", columns.ConvertAll(c => "@" + c)));
            foreach (DataRow row in dt.Rows)
            {
                Execute(ctx, sql, columns.ConvertAll(c => new SqlParam("@" + c, DbType.Object, row[c] == System.DBNull.Value ? null : row[c])));
            }
        }
        public static void ExecuteBatch(Context ctx, List<SqlObject> sqlObjects)
        {
            foreach (SqlObject sqlObject in sqlObjects)
            {
                using (SqliteCommand command = CreateCommand(ctx, sqlObject.Sql, sqlObject.Param))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        public static bool IsExistTable(Context ctx, string tableName)
        {
            return IsExist(ctx, "table", tableName);
        }

        public static bool IsExistView(Context ctx, string viewName)
        {
            return IsExist(ctx, "view", viewName);
        }

        private static bool IsExist(Context ctx, string type, string name)
        {
            List<SqlParam> parameters = new List<SqlParam> { new SqlParam("@type", DbType.String, type), new SqlParam("@name", DbType.String, name) };
            return ExecuteDataSet(ctx, "SELECT 1 FROM sqlite_master WHERE type = @type AND name = @name COLLATE NOCASE", parameters).Tables[0].Rows.Count > 0;
        }

        /// <summary>the first column of the first row, or null</summary>
        public static object ExecuteScalar(Context ctx, string strSQL, List<SqlParam> paramList)
        {
            using (SqliteCommand command = CreateCommand(ctx, strSQL, paramList))
            {
                object value = command.ExecuteScalar();
                return value == System.DBNull.Value ? null : value;
            }
        }
        public static IDataReader ExecuteReader(Context ctx, string strSQL)
        {
            return ExecuteReader(ctx, strSQL, (List<SqlParam>)null);
        }

        public static IDataReader ExecuteReader(Context ctx, string strSQL, List<SqlParam> paramList)
        {
            return CreateCommand(ctx, strSQL, paramList).ExecuteReader();
        }

        public static IDataReader ExecuteReader(Context ctx, string strSQL, SqlParam param)
        {
            return ExecuteReader(ctx, strSQL, new List<SqlParam> { param });
        }

        /// <summary>the rows of each statement, as one table a statement</summary>
        public static DataSet ExecuteDataSet(Context ctx, string strSQL, List<SqlParam> paramList = null)
        {
            DataSet dataSet = new DataSet();
            using (IDataReader reader = ExecuteReader(ctx, strSQL, paramList))
            {
                do
                {
                    DataTable table = dataSet.Tables.Add();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        table.Columns.Add(reader.GetName(i), typeof(object));
                    }
                    while (reader.Read())
                    {
                        object[] values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        table.Rows.Add(values);
                    }
                }
                while (reader.NextResult());
            }
            return dataSet;
        }

        /// <summary>the rows as data entities: a property of the type for each column it names, else one for each column</summary>
        public static DynamicObjectCollection ExecuteDynamicObject(Context ctx, string strSQL, DynamicObjectType type = null, IDictionary<string, System.Type> dbTypeMapping = null,
            CommandType cmdtype = CommandType.Text, params SqlParam[] paramList)
        {
            // This stub ignores cmdtype and dbTypeMapping, so the text always runs as a SQL
            // statement and values keep the types SQLite returns. Under ADO.NET,
            // CommandType.StoredProcedure would take the text as the name of a procedure to call.
            DataTable table = ExecuteDataSet(ctx, strSQL, paramList == null ? null : new List<SqlParam>(paramList)).Tables[0];
            if (type == null)
            {
                type = new DynamicObjectType("QueryResult");
                foreach (DataColumn column in table.Columns)
                {
                    type.RegisterProperty(column.ColumnName, column.ColumnName);
                }
            }
            DynamicObjectCollection rows = new DynamicObjectCollection();
            foreach (DataRow row in table.Rows)
            {
                DynamicObject dataEntity = new DynamicObject(type);
                foreach (DynamicProperty property in type.Properties)
                {
                    if (property.ColumnName != null && table.Columns.Contains(property.ColumnName))
                    {
                        object value = row[property.ColumnName];
                        dataEntity[property.Name] = value == System.DBNull.Value ? null : value;
                    }
                }
                rows.Add(dataEntity);
            }
            return rows;
        }

        /// <summary>a list of values (a table-valued parameter, KDDbType.Structured, Udt...) is bound as a JSON array, which
        /// TABLE(fn_StrSplit(@p, ...)) reads</summary>
        private static SqliteCommand CreateCommand(Context ctx, string sql, IEnumerable<SqlParam> parameters)
        {
            SqlFunctions.Register(ctx.Connection);
            SqliteCommand command = ctx.Connection.CreateCommand();
            command.Transaction = ctx.Transaction;
            // Every statement passes through SqlTranslator before SQLite sees it, so SQL Server
            // forms such as ISNULL, TOP n, SELECT ... INTO and N'text' work here as the plug-ins
            // write them. A form the translator does not rewrite goes to SQLite as written.
            command.CommandText = SqlTranslator.Translate(sql);
            if (parameters != null)
            {
                // SQL Server matches parameter names in any case, SQLite only in the same
                Dictionary<string, string> names = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
                foreach (SqlTranslator.Token token in SqlTranslator.Tokenize(command.CommandText))
                {
                    if (token.Kind == SqlTranslator.TokenKind.Word && token.Text.StartsWith("@")) names[token.Text] = token.Text;
                }
                foreach (SqlParam param in parameters)
                {
                    // SQLite would keep a decimal as text; a list of values (fn_StrSplit) goes as a JSON array
                    object value = param.Value is decimal ? (object)System.Convert.ToDouble(param.Value) : param.Value;
                    if (IsList(value))
                    {
                        value = System.Text.Json.JsonSerializer.Serialize(value);
                    }
                    string name;
                    command.Parameters.AddWithValue(names.TryGetValue(param.Name, out name) ? name : param.Name, value ?? System.DBNull.Value);
                }
            }
            return command;
        }

        private static bool IsList(object value)
        {
            return value is System.Collections.IEnumerable && !(value is string) && !(value is byte[]);
        }
    }
}
