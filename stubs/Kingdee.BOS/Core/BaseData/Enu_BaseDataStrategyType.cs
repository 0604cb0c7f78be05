// Stand-in for the Kingdee BOS platform: the control strategies of base data (T_META_BASEDATATYPE.FSTRATEGYTYPE).
namespace Kingdee.BOS.Core.BaseData
{
    public enum Enu_BaseDataStrategyType
    {
        /// <summary>shared: one row, used by the organizations that it is shared with</summary>
        Strategy1 = 1,

        /// <summary>allocated: a copy of the row for each organization that it is allocated to</summary>
        Strategy2 = 2
    }
}
