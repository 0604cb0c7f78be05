// Stand-in for the Kingdee BOS platform: the warn plug-in base and its event argument.
using System.Data;

namespace Kingdee.BOS.Core.Warn.PlugIn
{
    using Kingdee.BOS.Core.Warn.PlugIn.Args;

    /// <summary>the platform's warn service finds the monitored rows, then lets the plug-in parse them</summary>
    public abstract class AbstractWarnServicePlugIn
    {
        public Context Context { get; set; }

        /// <summary>the rows found stay the warned rows unless a plug-in changes them</summary>
        public virtual void ExcuteWarnParse(ExcuteWarnParseEventArgs e)
        {
        }
    }
}

namespace Kingdee.BOS.Core.Warn.PlugIn.Args
{
    public class ExcuteWarnParseEventArgs
    {
        public ExcuteWarnParseEventArgs(DataTable warnData)
        {
            WarnData = warnData;
        }

        /// <summary>the rows that the warn condition found</summary>
        public DataTable WarnData { get; }
    }
}
