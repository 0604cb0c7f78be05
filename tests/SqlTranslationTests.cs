/*
 * Runs SQL Server-style statements through DBUtils on an in-memory SQLite connection and checks
 * what comes back. xUnit builds a new instance for each test, so each test gets its own empty
 * database, which lasts only as long as the connection that Dispose closes.
 */
using System;
using System.Data;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Microsoft.Data.Sqlite;
using Xunit;

namespace ServicePlugIn.Tests
{
    /// <summary>the SQL Server forms that the plug-ins write, as DBUtils runs them on SQLite</summary>
    public class SqlTranslationTests : IDisposable
    {
        private readonly Context _ctx;

        public SqlTranslationTests()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            _ctx = new Context(connection);
        }

        public void Dispose()
        {
            _ctx.Connection.Dispose();
        }

        private object Scalar(string sql)
        {
            return DBUtils.ExecuteDataSet(_ctx, sql).Tables[0].Rows[0][0];
        }

        [Fact]
        public void ConvertToDecimalKeepsSqlServerDecimalArithmetic()
        {
            // 1500000 / 1000 / 1000 gives 1.5, and 1 / 3 gives 0.33 at scale 2 rather than the 0
            // of integer division; a CONVERT with a date style is refused with
            // NotSupportedException.
            Assert.Equal(1.5, Convert.ToDouble(Scalar("SELECT CONVERT(DECIMAL(16,6), CONVERT(DECIMAL(22,0),1500000) /1000 / 1000)")));
            Assert.Equal(0.33, Convert.ToDouble(Scalar("SELECT CONVERT(DECIMAL(16,2), CONVERT( decimal(22, 0), 1) / 3)")));
            Assert.Throws<NotSupportedException>(() => Scalar("SELECT CONVERT(VARCHAR(10), GETDATE(), 120)"));
        }

        [Fact]
        public void SelectIntoCreatesTheTableStatementByStatement()
        {
            // The N'' literal holds the words select, into, which must stay data while the last
            // statement's SELECT ... INTO creates TMP1; ROW_NUMBER over FID DESC numbers row 2
            // ('b') first.
            DBUtils.Execute(_ctx, @"/*dialect*/ CREATE TABLE T_SRC (FID INT, FNAME TEXT);
                INSERT INTO T_SRC VALUES (1, N'select x into y'), (2, 'b');
                WITH S AS (SELECT FID, FNAME FROM T_SRC WHERE FID IN (SELECT FID FROM T_SRC))
                SELECT FNAME, ROW_NUMBER() OVER(ORDER BY FID DESC) FIDENTITYID INTO TMP1 FROM S ORDER BY FID");

            DataTable rows = DBUtils.ExecuteDataSet(_ctx, "SELECT FNAME, FIDENTITYID FROM TMP1 ORDER BY FIDENTITYID").Tables[0];
            Assert.Equal(new[] { "b", "select x into y" }, Job.Column(rows, "FNAME"));
        }
    }
}
