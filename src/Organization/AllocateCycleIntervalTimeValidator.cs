/*
 * Rejects allocation-cycle records whose unit is minutes and whose first interval entry holds
 * fewer than 60 minutes; records with any other unit, or with no interval entries, pass without
 * errors.
 */
using Kingdee.BOS.Core.Validation;
using System;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Orm.DataEntity;

using Kingdee.BOS.Resource;
using Kingdee.BOS.Log;

namespace Kingdee.BOS.App.ServicePlugIn.Organization
{
    public class AllocateCycleIntervalTimeValidator : AbstractValidator
    {
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            foreach (ExtendedDataEntity item in dataEntities)
            {
                this.CheckIntervalTime(item, validateContext, ctx);
            }

        }

        private void CheckIntervalTime(ExtendedDataEntity data, ValidateContext validateContext, Context ctx)
        {
            var unit = data["UNIT"] as string;
            // UNIT holds the enum number as a string. A null string converts to 0, which matches
            // no member and skips the check. A non-numeric string makes Convert.ToInt32 throw.
            var allocateCycle = (AllocateCycle)Convert.ToInt32(unit);
            // 判断是分配周期是否为分钟，只有是分钟才进行检查 
            if (allocateCycle != AllocateCycle.Minute)
            {
                return;
            }
            // 获取分配周期    DynamicObjectCollection
            DynamicObjectCollection intervalTime = data["WARNCYCLEDAY"] as DynamicObjectCollection;
            // A missing or empty WARNCYCLEDAY collection passes, because there is no interval to
            // check.
            if (intervalTime == null || intervalTime.Count <= 0)
            {
                return;
            }
            // 获取间隔时间间隔
            int intervalTimeMinutes = Convert.ToInt32(intervalTime[0]["DAY"]);
            if (intervalTimeMinutes >= 60)
            {
                return;
            }
            var error = ResManager.LoadKDString("间隔时间不能少于60分钟！", "002006000006224", SubSystemType.BOS);
            // The record Id serves as both the error title and the primary key, and the same
            // message fills the error text and its summary.
            var notice = new ValidationErrorInfo(data["Id"].ToString(), data["Id"].ToString(), data.DataEntityIndex, data.RowIndex, "E1", error, error, ErrorLevel.SysFatalError);

            validateContext.AddError(data, notice);
        }
        /// <summary>
        /// 分配周期
        /// </summary>
        private enum AllocateCycle
        {
            /// <summary>
            /// 分钟
            /// </summary>
            Minute=1,
            /// <summary>
            /// 按天
            /// </summary>
            Day=2,
            /// <summary>
            /// 按周
            /// </summary>
            Week=3,
            /// <summary>
            /// 月
            /// </summary>
            Month=4,
            /// <summary>
            /// 年
            /// </summary>
            Year=5
        }
    }
} 
