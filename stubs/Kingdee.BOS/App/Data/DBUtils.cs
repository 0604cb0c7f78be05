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

        public static int Execute(Context ctx, string strSQL, SqlParam param)
        {
            return Execute(ctx, strSQL, new List<SqlParam> { param });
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

        public static void ExecuteBatch(Context ctx, List<string> sqlArray, int batchSize)
        {
            foreach (string sql in sqlArray)
            {
                Execute(ctx, sql);
            }
        }

        /// <summary>the rows of a query as data entities, a property for each column</summary>
        public static DynamicObjectCollection ExecuteDynamicObject(Context ctx, string strSQL, List<SqlParam> paramList = null)
        {
            DataTable table = ExecuteDataSet(ctx, strSQL, paramList).Tables[0];
            DynamicObjectType type = new DynamicObjectType("QueryRow");
            foreach (DataColumn column in table.Columns)
            {
                type.RegisterProperty(column.ColumnName);
            }
            DynamicObjectCollection rows = new DynamicObjectCollection();
            foreach (DataRow row in table.Rows)
            {
                DynamicObject dataEntity = new DynamicObject(type);
                foreach (DataColumn column in table.Columns)
                {
                    dataEntity[column.ColumnName] = row[column] == System.DBNull.Value ? null : row[column];
                }
                rows.Add(dataEntity);
            }
            return rows;
        }

        /// <summary>a session table of its own for the caller: a temporary table with the name and a number, which it returns</summary>
        public static string CreateSessionTemplateTable(Context ctx, string tableName, string structure)
        {
            string name = tableName + "_" + System.Threading.Interlocked.Increment(ref _sessionTables);
            Execute(ctx, "CREATE TEMP TABLE " + name + " " + structure);
            return name;
        }

        private static int _sessionTables;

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

        private static SqliteCommand CreateCommand(Context ctx, string sql, IEnumerable<SqlParam> parameters)
        {
            SqliteCommand command = ctx.Connection.CreateCommand();
            command.Transaction = ctx.Transaction;
            command.CommandText = SqlTranslator.Translate(sql);
            if (parameters != null)
            {
                foreach (SqlParam param in parameters)
                {
                    // SQLite would keep a decimal as text; a list of keys goes as a JSON array, which TABLE(fn_StrSplit(...)) reads
                    object value = param.Value is decimal ? (object)System.Convert.ToDouble(param.Value) : param.Value;
                    if (value is System.Array && !(value is byte[]))
                    {
                        value = System.Text.Json.JsonSerializer.Serialize(value);
                    }
                    command.Parameters.AddWithValue(param.Name, value ?? System.DBNull.Value);
                }
            }
            return command;
        }
    }
}
