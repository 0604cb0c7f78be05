// Stand-in for the Kingdee BOS platform: the worker that runs tasks (here at once, on the calling thread).
using System;

namespace Kingdee.BOS.KDThread
{
    public class AsynResult
    {
    }

    public static class MainWorker
    {
        /// <summary>runs the task, then its callback</summary>
        public static void QuequeTask(Action task, Action<AsynResult> callback)
        {
            task();
            callback(new AsynResult());
        }

        /// <summary>runs the task, then its callback where one is given</summary>
        public static void QuequeTask(Context ctx, Action task, Action<AsynResult> callback)
        {
            task();
            if (callback != null)
            {
                callback(new AsynResult());
            }
        }
    }
}
