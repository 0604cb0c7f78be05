// Stand-in for the Kingdee BOS platform: the session context, with the open SQLite connection that DBUtils runs on.
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace Kingdee.BOS
{
    public enum DatabaseType
    {
        MS_SQL_Server,
        Oracle,
        Oracle9,
        Oracle10,
        MySql,
        KingbaseES,
        HIGHTGO,
        KINGBASE
    }

    public class OrganizationInfo
    {
        public long ID { get; set; }

        public string Name { get; set; }
    }

    public class Context
    {
        public Context(SqliteConnection connection)
        {
            Connection = connection;
            DatabaseType = DatabaseType.MS_SQL_Server;
            UserLocale = CultureInfo.GetCultureInfo(LocaleValue.DefaultLCID);
            CurrentOrganizationInfo = new OrganizationInfo();
            DBId = new SqliteConnectionStringBuilder(connection.ConnectionString).DataSource;
            SystemTimeZone = new KDTimeZone();
            CurrentUserTimeZone = new KDTimeZone();
            WeiboAuthInfo = new Kingdee.BOS.Core.Weibo.WeiboAuthInfo();
        }

        /// <summary>the id of the data center: here the SQLite data source</summary>
        public string DBId { get; set; }

        /// <summary>the database that every statement of DBUtils runs on</summary>
        public SqliteConnection Connection { get; }

        /// <summary>the open transaction of the running operation, if any</summary>
        public SqliteTransaction Transaction { get; set; }

        public long UserId { get; set; }

        public string UserName { get; set; }

        public CultureInfo UserLocale { get; set; }

        public OrganizationInfo CurrentOrganizationInfo { get; set; }

        public bool IsMultiOrg { get; set; }

        public DatabaseType DatabaseType { get; set; }

        public KDTimeZone SystemTimeZone { get; set; }

        public KDTimeZone CurrentUserTimeZone { get; set; }
        public string TenantId { get; set; }

        /// <summary>the account of the enterprise's Yunzhijia (Weibo) network that the session signs in with</summary>
        public Kingdee.BOS.Core.Weibo.WeiboAuthInfo WeiboAuthInfo { get; set; }
    }

    public class SqlParam
    {
        public SqlParam(string name, System.Data.DbType dbType, object value)
        {
            Name = name;
            DbType = dbType;
            Value = value;
        }

        public SqlParam(string name, KDDbType dbType, object value)
            : this(name, System.Enum.TryParse(dbType.ToString(), out System.Data.DbType type) ? type : System.Data.DbType.Object, value)
        {
        }

        public string Name { get; }

        public System.Data.DbType DbType { get; }

        public object Value { get; }
    }

    /// <summary>a text in one or more languages, by LCID</summary>
    public class LocaleValue : System.Collections.Generic.Dictionary<int, string>
    {
        public const int DefaultLCID = 2052;

        public LocaleValue(string value) : this(value, DefaultLCID)
        {
        }

        public LocaleValue(string value, int lcid)
        {
            this[lcid] = value;
        }

        /// <summary>the text in this language, null where there is none</summary>
        public new string this[int lcid]
        {
            get
            {
                string value;
                return TryGetValue(lcid, out value) ? value : null;
            }
            set { base[lcid] = value; }
        }

        public override string ToString()
        {
            string value;
            return TryGetValue(DefaultLCID, out value) ? value : string.Join(",", Values);
        }
    }
}
