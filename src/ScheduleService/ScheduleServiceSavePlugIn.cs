using Kingdee.BOS.App.Core.ScheduleService;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.ServicePlugIn.ScheduleService
{
    /// <summary>
    /// 操作服务插件-执行计划保存操作服务插件
    /// </summary>
    [Description("执行计划保存操作服务插件")]
    public class ScheduleServiceSavePlugIn : AbstractOperationServicePlugIn
    {
        List<Schedule> _lstModifySchedule = new List<Schedule>();
        /// <summary>
        /// 是否修改并且记操作日志
        /// </summary>
        private bool _isModifyAndWriteLog = false;

        /// <summary>
        /// 操作执行前事务操作增加插件变化
        /// </summary>
        /// <param name="e">The e.</param>
        public override void BeforeExecuteOperationTransaction(BeforeExecuteOperationTransaction e)
        {
            base.BeforeExecuteOperationTransaction(e);

            if (this.FormOperation.OperationId != 8L)
            {
                return;
            }

            Dictionary<string, bool> dictFirstSaveFlags = null;
            if (Option.TryGetVariableValue<Dictionary<string, bool>>("FirstSaveFlag", out dictFirstSaveFlags))
            {
                return;
            }

            if (!FormOperation.WriteOperateLog)
            {
                return;
            }

            _isModifyAndWriteLog = true;
            //保存执行计划的变化
            if (e.SelectedRows != null)
            {
                ScheduleReader reader = new ScheduleReader();
                foreach (var row in e.SelectedRows)
                {
                    object pkValue = OrmUtils.GetPrimaryKeyValue(row.DataEntity, true);
                    Schedule schedule = reader.GetScheduleByTypeId(Context, Convert.ToString(pkValue));
                    _lstModifySchedule.Add(schedule);
                }
            }
        }

        /// <summary>
        /// 操作执行后事务操作增加插件变化
        /// </summary>
        /// <param name="e">The e.</param>
        public override void AfterExecuteOperationTransaction(AfterExecuteOperationTransaction e)
        {
            base.AfterExecuteOperationTransaction(e);

            if (!_isModifyAndWriteLog)
            {
                return;
            }

            //没有任何操作变化
            if (this.OperationResult == null)
            {
                return;
            }

            List<OperateResult> lstOper = this.OperationResult.OperateResult.ToList();
            ScheduleReader reader = new ScheduleReader();

            ComboField ufExecuteIntervalUnit = this.BusinessInfo.GetField("FEXECUTEINTERVALUNIT") as ComboField;

            foreach (OperateResult oper in lstOper)
            {
                if (oper.PKValue == null || !oper.SuccessStatus)
                {
                    continue;
                }

                Schedule schedule1 = _lstModifySchedule.FirstOrDefault(x => x.ScheduleTypeId == (oper.PKValue).ToString());
                if (schedule1 == null)
                {
                    continue;
                }

                string scheduleTypeId = oper.PKValue.ToString();
                Schedule schedule2 = reader.GetScheduleByTypeId(this.Context, scheduleTypeId);

                StringBuilder sbExtraMessage = new StringBuilder();

                string strName1 = ObjectUtils.Object2String(schedule2.Name);
                string strName2 = ObjectUtils.Object2String(schedule1.Name);

                if (strName1 != strName2 && strName1 != "")
                {
                    string changeName = string.Format(
                                    ResManager.LoadKDString("名称已修改：修改前【{0}】，修改后【{1}】", "00215142000003935", SubSystemType.BOS),
                                    strName2, strName1);
                    sbExtraMessage.AppendLine(changeName);
                }

                if (schedule2.ExecuteIntervalUnit != schedule1.ExecuteIntervalUnit)
                {
                    string oldValue = schedule1.ExecuteIntervalUnit.ToString();
                    string newValue = schedule2.ExecuteIntervalUnit.ToString();
                    if (ufExecuteIntervalUnit != null)
                    {
                        oldValue = ufExecuteIntervalUnit.GetEnumItemName((int)schedule1.ExecuteIntervalUnit);
                        newValue = ufExecuteIntervalUnit.GetEnumItemName((int)schedule2.ExecuteIntervalUnit);
                    }
                    string msghis = string.Format(
                                    ResManager.LoadKDString("间隔单位已修改：修改前【{0}】，修改后【{1}】", "00215142000003936", SubSystemType.BOS),
                                    oldValue, newValue);
                    sbExtraMessage.AppendLine(msghis);
                }

                if (schedule2.ExecuteInterval != schedule1.ExecuteInterval)
                {
                    string msghis = string.Format(
                                    ResManager.LoadKDString("间隔时间已修改：修改前【{0}】，修改后【{1}】", "00215142000003937", SubSystemType.BOS),
                                    schedule1.ExecuteInterval.ToString(), schedule2.ExecuteInterval.ToString());
                    sbExtraMessage.AppendLine(msghis);
                }

                if (schedule2.ExecuteTime != schedule1.ExecuteTime)
                {
                    string msghis = string.Format(
                                    ResManager.LoadKDString("执行时间已修改：修改前【{0}】，修改后【{1}】", "00215142000003938", SubSystemType.BOS),
                                    schedule1.ExecuteTime.ToString(), schedule2.ExecuteTime.ToString());
                    sbExtraMessage.AppendLine(msghis);
                }

                if (schedule2.Cron != schedule1.Cron)
                {
                    string msghis = string.Format(
                                    ResManager.LoadKDString("Cron表达式已修改：修改前【{0}】，修改后【{1}】", "00215142000004045", SubSystemType.BOS),
                                    schedule1.Cron, schedule2.Cron);
                    sbExtraMessage.AppendLine(msghis);
                }
                oper.ExtraMessage = sbExtraMessage.ToString();
            }
        }
    }
}
