// Stand-in for the Kingdee BOS platform: the proxy that fires the organization change events at the change plug-ins
// that a form registers; no form here registers any, so each event is left as it came (not cancelled).
using Kingdee.BOS.Core.Base.Organization.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Base.Organization.PlugIn
{
    public class ChangeOrgServicePlugInProxy
    {
        public void InitProxy(BusinessInfo billInfo, BusinessInfo changeInfo, Context ctx, IOperationResult operationResult)
        {
        }

        public void FireBeforeServiceOrgChanged(BeforeServiceOrgChangedArgs e)
        {
        }

        public void FireAfterServiceOrgChanged(AfterServiceOrgChangedArgs e)
        {
        }

        public void FireBeforeSingleOrgChanged(BeforeSingleOrgChangedArgs e)
        {
        }

        public void FireAfterSingleOrgChanged(AfterSingleOrgChangedArgs e)
        {
        }
    }
}

namespace Kingdee.BOS.Core.Base.Organization.PlugIn.Args
{
    /// <summary>an organization change event on a data entity of a form: a plug-in may cancel it</summary>
    public abstract class OrgChangedArgs
    {
        protected OrgChangedArgs(DynamicObject dataEntity, BusinessInfo businessInfo)
        {
            DataEntity = dataEntity;
            BusinessInfo = businessInfo;
        }

        public DynamicObject DataEntity { get; }

        public BusinessInfo BusinessInfo { get; }

        public bool Cancel { get; set; }
    }

    public class BeforeServiceOrgChangedArgs : OrgChangedArgs
    {
        public BeforeServiceOrgChangedArgs(DynamicObject dataEntity, BusinessInfo businessInfo) : base(dataEntity, businessInfo)
        {
        }
    }

    public class AfterServiceOrgChangedArgs : OrgChangedArgs
    {
        public AfterServiceOrgChangedArgs(DynamicObject dataEntity, BusinessInfo businessInfo) : base(dataEntity, businessInfo)
        {
        }
    }

    public class BeforeSingleOrgChangedArgs : OrgChangedArgs
    {
        public BeforeSingleOrgChangedArgs(DynamicObject dataEntity, BusinessInfo businessInfo) : base(dataEntity, businessInfo)
        {
        }
    }

    public class AfterSingleOrgChangedArgs : OrgChangedArgs
    {
        public AfterSingleOrgChangedArgs(DynamicObject dataEntity, BusinessInfo businessInfo) : base(dataEntity, businessInfo)
        {
        }
    }
}
