// Stand-in for the Kingdee BOS platform: background tasks; the stand-in runs the task at once.
using System;

namespace Kingdee.BOS.KDThread
{
    public static class MainWorker
    {
        public static void QuequeTask(Context ctx, Action action, Action<object> callback)
        {
            action();
        }
    }
}
