// Stand-in for the Kingdee BOS platform: the SQL Server and KSQL functions that SQLite lacks, registered on the connection.
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using Microsoft.Data.Sqlite;

namespace Kingdee.BOS.App.Data
{
    public static class SqlFunctions
    {
        /// <summary>the stored form of a date and time: text that sorts as the time does</summary>
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        private static readonly ConditionalWeakTable<SqliteConnection, object> Registered = new ConditionalWeakTable<SqliteConnection, object>();

        /// <summary>GETDATE(), DATEDIFF('MINUTE', a, b) (the translation quotes the date part), TO_DATE(text, format)</summary>
        public static void Register(SqliteConnection connection)
        {
            object done;
            if (Registered.TryGetValue(connection, out done))
            {
                return;
            }
            Registered.Add(connection, new object());
            connection.CreateFunction("GETDATE", () => DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture), false);
            connection.CreateFunction<string, string, string, object>("DATEDIFF", DateDiff);
            connection.CreateFunction<string, string, string>("TO_DATE", (text, format) => ToDate(text));
        }

        /// <summary>as SQL Server counts them: the minute boundaries crossed from start to end</summary>
        private static object DateDiff(string part, string start, string end)
        {
            if (!string.Equals(part, "MINUTE", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("DATEDIFF by " + part + " is not translated");
            }
            if (start == null || end == null)
            {
                return null;
            }
            long startMinutes = Parse(start).Ticks / TimeSpan.TicksPerMinute;
            long endMinutes = Parse(end).Ticks / TimeSpan.TicksPerMinute;
            return endMinutes - startMinutes;
        }

        /// <summary>KSQL's TO_DATE; an empty text converts, as in SQL Server, to 1900-01-01</summary>
        private static string ToDate(string text)
        {
            if (text == null)
            {
                return null;
            }
            DateTime time = string.IsNullOrWhiteSpace(text) ? new DateTime(1900, 1, 1) : Parse(text);
            return time.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        private static DateTime Parse(string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
