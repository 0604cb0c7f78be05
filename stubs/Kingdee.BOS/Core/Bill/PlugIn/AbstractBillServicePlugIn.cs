// Stand-in for the Kingdee BOS platform: the bill service plug-in base, called around the save of a bill.
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Bill.PlugIn
{
    /// <summary>The platform sets the context, the form and the bill's data, calls BeforeSave, then saves the bill.</summary>
    public abstract class AbstractBillServicePlugIn
    {
        public Context Context { get; set; }

        public BusinessInfo BusinessInfo { get; set; }

        public DynamicObject[] DynamicObjects { get; set; }

        public virtual void BeforeSave(BeforeSaveEventArgs e)
        {
        }
    }
}

namespace Kingdee.BOS.Core.Bill.PlugIn.Args
{
    public class BeforeSaveEventArgs
    {
    }
}
