// Stand-in for the Kingdee BOS platform: AES encryption under a key derived from a name.
using System.Security.Cryptography;
using System.Text;

namespace Kingdee.BOS.Security
{
    /// <summary>AES-256-CBC: the key is the SHA-256 of the name, the IV the first 16 bytes of its MD5</summary>
    public class AESEncryptor
    {
        private readonly byte[] _key;
        private readonly byte[] _iv;

        public AESEncryptor(string keyName)
        {
            _key = SHA256.HashData(Encoding.UTF8.GetBytes(keyName));
            _iv = MD5.HashData(Encoding.UTF8.GetBytes(keyName));
        }

        public byte[] Encrypt(byte[] data)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = _key;
                return aes.EncryptCbc(data, _iv);
            }
        }
    }

    public static class ByteArrayExtensions
    {
        public static string ToBase64(this byte[] data)
        {
            return System.Convert.ToBase64String(data);
        }
    }
}
