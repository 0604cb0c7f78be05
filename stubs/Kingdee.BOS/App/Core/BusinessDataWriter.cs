// Stand-in for the Kingdee BOS platform: the writer of business data, whose namespace names its cache region.
namespace Kingdee.BOS.App.Core
{
    public class BusinessDataWriter
    {
    }
}
