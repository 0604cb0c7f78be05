// Stand-in for the Kingdee BOS platform: hashes of sensitive values.
using System.Security.Cryptography;
using System.Text;

namespace Kingdee.BOS.Util
{
    public static class AesEncrypUtils
    {
        /// <summary>the SHA-256 of the text's UTF-8 bytes, in lower-case hex</summary>
        public static string GetSha256Hash(string text)
        {
            return System.Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }
    }
}
