// Stand-in for the Kingdee BOS platform: namespaces that the plug-ins import before any of their types is used here.
namespace Kingdee.BOS.App.Core.Permissions
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.App.Core.RegInterface.ModelService
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.App.Core.Utils
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.App.Core.Warn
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

namespace Kingdee.BOS.BusinessEntity.MessageSet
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

namespace Kingdee.BOS.Collections.Generic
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

namespace Kingdee.BOS.Contracts.Validation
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

namespace Kingdee.BOS.Core.BusinessFlow.FieldEntity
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

namespace Kingdee.BOS.Core.Cache
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.Common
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

namespace Kingdee.BOS.Core.DB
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

namespace Kingdee.BOS.Core.MessageSet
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

namespace Kingdee.BOS.Core.Metadata.ControlElement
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

namespace Kingdee.BOS.Core.Metadata.DataEntity
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.Metadata.DataEntity.Elements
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

namespace Kingdee.BOS.Core.Metadata.FormOperation
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.Metadata.OrgStructrue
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

namespace Kingdee.BOS.Core.Objects.Permission.Parameter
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

namespace Kingdee.BOS.Core.Reflection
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

namespace Kingdee.BOS.Core.Utils
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.Warn.PlugIn.Option
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.DataEntity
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

namespace Kingdee.BOS.Enums
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Job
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

namespace Kingdee.BOS.Orm.Contracts
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Orm.Metadata.EntityElement
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Orm.Operation
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Orm.Permission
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

namespace Kingdee.BOS.ServiceHelper
{
    internal static class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.ServiceHelper.Metadata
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

namespace Kingdee.BOS.SqlExpress
{
    internal static class NamespaceMarker
    {
    }
}
