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

namespace Kingdee.BOS.Core.BusinessFlow.FieldEntity
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.Constant
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Contracts.Validation
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.Serialization
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.UI
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.Metadata.DataEntity
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.SqlBuilder
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.Metadata.ElementMetadata
{
    internal static class NamespaceMarker
    {
    }
}
