// Stand-in for the Kingdee BOS platform: a bill form's global parameters, read from their data entity.
using System;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BillGlobalParam
{
    public class BillGlobalParameter
    {
        private readonly DynamicObject _dataEntity;

        public BillGlobalParameter(DynamicObject dataEntity)
        {
            _dataEntity = dataEntity;
        }

        /// <summary>whether the bill numbers are kept apart by organization ('1' or true)</summary>
        public bool IsOrgCtrlBillCode
        {
            get
            {
                string value = Convert.ToString(_dataEntity["IsOrgCtrlBillCode"]);
                return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
