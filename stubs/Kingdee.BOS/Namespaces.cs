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

namespace Kingdee.BOS.BusinessEntity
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

namespace Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.KDThread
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

namespace Kingdee.BOS.Core.SqlBuilder
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.ServiceFacade.KDService
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.ServiceFacade.KDServiceFx
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.Metadata.FormOperation
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.Metadata.BDFormOperationElement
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

namespace Kingdee.BOS.SqlBuilder.Sqls
{
    internal static class NamespaceMarker
    {
    }
}
