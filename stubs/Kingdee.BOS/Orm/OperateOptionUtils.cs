// Stand-in for the Kingdee BOS platform: named options of an operation.
namespace Kingdee.BOS.Orm
{
    public static class OperateOptionUtils
    {
        /// <summary>the name of the option read by the view service's LoadSingle</summary>
        internal const string ThrowExceptionWhenNotFind = "ThrowExceptionWhenNotFind";

        public static void SetThrowExceptionWhenNotFind(OperateOption option, bool value)
        {
            option.SetVariableValue(ThrowExceptionWhenNotFind, value);
        }
    }
}
