// Stand-in for the Kingdee BOS platform: namespaces that the plug-ins import before any of their types is used here.
namespace Kingdee.BOS.DataEntity
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.Enums
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Authentication
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.SqlExpress
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.CommonFilter
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.Metadata.ControlElement
{
    internal static class NamespaceMarker
    {
    }
}
