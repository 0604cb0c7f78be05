// Stand-in for the Kingdee BOS platform: the base of report data services.
using System.Data;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Report;

namespace Kingdee.BOS.Contracts.Report
{
    /// <summary>
    /// The platform calls Initialize, GetReportHeaders, then BuilderReportSqlAndTempTable with a fresh temporary
    /// table name, then reads that table's rows in the order of FIDENTITYID.
    /// </summary>
    public abstract class SysReportBaseService
    {
        /// <summary>the row number column that a report adds to its temporary table; {0} is the order</summary>
        protected string KSQL_SEQ = "ROW_NUMBER() OVER(ORDER BY {0}) FIDENTITYID";

        public Context Context { get; set; }

        public ReportProperty ReportProperty { get; } = new ReportProperty();

        public virtual void Initialize()
        {
        }

        public virtual ReportHeader GetReportHeaders(IRptParams filter)
        {
            return new ReportHeader();
        }

        /// <summary>the base puts the platform's index on the temporary table, where a report names one</summary>
        public virtual void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            string indexSql = GetIdentityFieldIndexSQL(tableName);
            if (!string.IsNullOrEmpty(indexSql))
            {
                DBUtils.Execute(Context, indexSql);
            }
        }

        /// <summary>the index that the platform puts on FIDENTITYID; the stand-in's temporary tables need none</summary>
        protected virtual string GetIdentityFieldIndexSQL(string tableName)
        {
            return "";
        }

        protected virtual DataTable GetReportData(string tablename, IRptParams filter)
        {
            return DBUtils.ExecuteDataSet(Context, "SELECT * FROM " + tablename + " ORDER BY FIDENTITYID").Tables[0];
        }

        /// <summary>the platform's read of the report rows, through GetReportData as a report may override it</summary>
        internal DataTable ReadReportData(string tableName, IRptParams filter)
        {
            return GetReportData(tableName, filter);
        }
    }
}
