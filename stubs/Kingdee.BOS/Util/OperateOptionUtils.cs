// Stand-in for the Kingdee BOS platform: named options of an operation.
using Kingdee.BOS.Orm;

namespace Kingdee.BOS.Util
{
    public static class OperateOptionUtils
    {
        /// <summary>whether a load throws where the row is missing (it does unless told not to)</summary>
        public static void SetThrowExceptionWhenNotFind(OperateOption option, bool value)
        {
            option.SetVariableValue("ThrowExceptionWhenNotFind", value);
        }
    }
}
