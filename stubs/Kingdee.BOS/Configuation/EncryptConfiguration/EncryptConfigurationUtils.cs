// Stand-in for the Kingdee BOS platform: the encrypted settings of the installation; none is set here.
namespace Kingdee.BOS.Configuation.EncryptConfiguration
{
    public static class EncryptConfigurationUtils
    {
        public static string GetValue(string key)
        {
            return null;
        }
    }
}
