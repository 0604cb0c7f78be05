// Stand-in for the Kingdee BOS platform: the log, written to standard error.
using System;

namespace Kingdee.BOS.Log
{
    public static class LoggerWithContext
    {
        public static void Info(Context ctx, string title, string message)
        {
            Console.Error.WriteLine("INFO {0} {1}", title, message);
        }

        public static void Error(Context ctx, string title, string message, Exception ex)
        {
            Console.Error.WriteLine("ERROR {0} {1}", title, message);
        }
    }
}
