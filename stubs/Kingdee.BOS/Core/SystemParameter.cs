// Stand-in for the Kingdee BOS platform: the system parameter plug-in base and its event arguments.
namespace Kingdee.BOS.Core.SystemParameter.PlugIn
{
    using Kingdee.BOS.Core.SystemParameter.PlugIn.Args;

    /// <summary>
    /// The platform calls, in order: BeforeVerify, Verify, BeforeSave, the save of the parameters,
    /// then AfterSave, or SaveBillFailed where the save failed.
    /// </summary>
    public abstract class AbstractSystemParameterServicePlugIn
    {
        public virtual void BeforeVerify(BeforeVerifyEventArgs e)
        {
        }

        public virtual void Verify(VerifyEventArgs e)
        {
        }

        public virtual void BeforeSave(BeforeSaveEventArgs e)
        {
        }

        public virtual void SaveBillFailed(SaveBillFailedEventArgs e)
        {
        }

        public virtual void AfterSave(AfterSaveEventArgs e)
        {
        }
    }
}

namespace Kingdee.BOS.Core.SystemParameter.PlugIn.Args
{
    public class BeforeVerifyEventArgs
    {
    }

    public class VerifyEventArgs
    {
    }

    public class BeforeSaveEventArgs
    {
    }

    public class SaveBillFailedEventArgs
    {
    }

    public class AfterSaveEventArgs
    {
    }
}
