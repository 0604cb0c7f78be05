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

namespace Kingdee.BOS.Core.Objects
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.Objects.Permission
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.EnumConst
{
    internal static class NamespaceMarker
    {
    }
}
