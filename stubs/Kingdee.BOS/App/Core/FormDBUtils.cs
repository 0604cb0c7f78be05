// Stand-in for the Kingdee BOS platform: the form metadata's versions, which the clients' caches follow; the stand-in reports the call.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core
{
    public static class FormDBUtils
    {
        public static void UpdateFormTypeVersion(List<string> formIds, Context ctx)
        {
            Console.Error.WriteLine("FormDBUtils.UpdateFormTypeVersion formIds={0}", string.Join(",", formIds));
        }
    }
}
