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

namespace Kingdee.BOS.Core.BusinessRule
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.DynamicForm.Operation
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.MobileModel
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.Report.PlugIn
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.Report.PlugIn.Args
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

namespace Kingdee.BOS.KDThread
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.Bill
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.List.PlugIn
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.List.PlugIn.Args
{
    internal static class NamespaceMarker
    {
    }
}
