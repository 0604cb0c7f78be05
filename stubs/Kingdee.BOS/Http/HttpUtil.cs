// Stand-in for the Kingdee BOS platform: HTTP calls to other servers, reported on standard error.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Http
{
    public static class HttpUtil
    {
        public static void PostAsync(string url, Dictionary<string, string> headers, string body)
        {
            Console.Error.WriteLine("HttpUtil.PostAsync url={0} headers={1} body={2}", url,
                string.Join(";", headers.Select(h => h.Key + ":" + h.Value)), body);
        }
    }
}
