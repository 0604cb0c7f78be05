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

namespace Kingdee.BOS.BusinessEntity
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.BusinessEntity.ServiceHelper
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.Utils
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.KDSReport.Rpt
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Orm.Utils
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.Reflection
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.App.Core.Permissions
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Contracts.Permission
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.ParameterModel
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Enums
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

namespace Kingdee.BOS.Collections.Generic
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.Basic
{
    internal static class NamespaceMarker
    {
    }
}
