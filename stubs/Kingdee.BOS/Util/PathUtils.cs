// Stand-in for the Kingdee BOS platform: the token that the file service reads.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;

namespace Kingdee.BOS.Util
{
    public static class PathUtils
    {
        /// <summary>the values as a JSON web token (header.payload.), unsigned: the stand-in holds no key of the file service</summary>
        public static string EncodeJsonWebToken(Dictionary<string, object> payload)
        {
            return Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Base64Url(JsonSerializer.Serialize(payload)) + ".";
        }

        private static string Base64Url(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
