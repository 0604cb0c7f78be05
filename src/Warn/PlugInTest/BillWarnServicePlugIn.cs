/*
 * Warning service plugin whose only override hands ExcuteWarnParse straight to
 * AbstractWarnServicePlugIn, adding no logic of its own.
 */
using Kingdee.BOS.Core.SqlBuilder;

using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.PlugIn;
using Kingdee.BOS.Core.Warn.PlugIn.Args;
using Kingdee.BOS.Core.Warn.PlugIn.Option;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Core.Objects.Permission.Parameter;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Orm.Metadata.EntityElement;

namespace Kingdee.BOS.App.ServicePlugIn.Warn.PlugInTest
{
    /// <summary>
    /// 测试插件-单据预警
    /// </summary>
    public class BillWarnServicePlugIn : AbstractWarnServicePlugIn
    {
        public override void ExcuteWarnParse(ExcuteWarnParseEventArgs e)
        {
            // The event args e reach the base unchanged, so only the default warning parsing takes
            // place.
            base.ExcuteWarnParse(e);
        }
    }
}
