// Stand-in for the Kingdee BOS platform: runs every statement for real on the Context's SQLite connection.
using System.Collections.Generic;
using System.Data;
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
            return Execute(ctx, strSQL, null);
        }

        public static int Execute(Context ctx, string strSQL, List<SqlParam> paramList)
        {
            using (SqliteCommand command = CreateCommand(ctx, strSQL, paramList))
            {
                return command.ExecuteNonQuery();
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

        /// <summary>statements without parameters, run one by one (the batch size only groups them on the server)</summary>
        public static void ExecuteBatch(Context ctx, List<string> sqlArray, int batchSize)
        {
            ExecuteBatch(ctx, sqlArray.ConvertAll(sql => new SqlObject(sql, new List<SqlParam>())));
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

        /// <summary>the first column of the first row as T, or the default where there is no row or it is null</summary>
        public static T ExecuteScalar<T>(Context ctx, string strSQL, T defaultValue, params SqlParam[] paramList)
        {
            object value = ExecuteScalar(ctx, strSQL, new List<SqlParam>(paramList));
            return value == null ? defaultValue : (T)System.Convert.ChangeType(value, typeof(T));
        }

        public static IDataReader ExecuteReader(Context ctx, string strSQL)
        {
            return ExecuteReader(ctx, strSQL, null);
        }

        public static IDataReader ExecuteReader(Context ctx, string strSQL, List<SqlParam> paramList)
        {
            return CreateCommand(ctx, strSQL, paramList).ExecuteReader();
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
                // SQL Server matches parameter names in any case, SQLite only in the same
                Dictionary<string, string> names = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
                foreach (SqlTranslator.Token token in SqlTranslator.Tokenize(command.CommandText))
                {
                    if (token.Kind == SqlTranslator.TokenKind.Word && token.Text.StartsWith("@")) names[token.Text] = token.Text;
                }
                foreach (SqlParam param in parameters)
                {
                    // SQLite would keep a decimal as text; a table-valued parameter goes as a JSON array (see fn_StrSplit)
                    object value = param.Value is decimal ? (object)System.Convert.ToDouble(param.Value) : param.Value;
                    if (value is System.Array && !(value is byte[]))
                    {
                        value = System.Text.Json.JsonSerializer.Serialize(value);
                    }
                    string name;
                    command.Parameters.AddWithValue(names.TryGetValue(param.Name, out name) ? name : param.Name, value ?? System.DBNull.Value);
                }
            }
            return command;
        }
    }
}
