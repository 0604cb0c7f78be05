/*
 * Adds change details to the operation log for saved execution plans. Before the transaction, and
 * only for operation id 8 with logging on and no FirstSaveFlag option, it sets a flag and records
 * a Schedule snapshot for each selected row through ScheduleReader. After the transaction, for
 * each successful result whose key matches a snapshot, it reads the schedule again. It then
 * compares name, interval unit, interval, execute time and Cron, and writes one localized line per
 * difference into that result's ExtraMessage. Both handlers share _lstModifySchedule and
 * _isModifyAndWriteLog, so the before handler must run first on the same instance.
 */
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
        /// <summary>
        /// Schedules read before the save, matched later by ScheduleTypeId against each result's
        /// primary key.
        /// </summary>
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

            // Any other operation id leaves _isModifyAndWriteLog false, so the after handler also
            // does nothing.
            if (this.FormOperation.OperationId != 8L)
            {
                return;
            }

            Dictionary<string, bool> dictFirstSaveFlags = null;
            // Only whether the variable exists matters: if TryGetVariableValue returns true,
            // whatever the dictionary holds, nothing is logged.
            if (Option.TryGetVariableValue<Dictionary<string, bool>>("FirstSaveFlag", out dictFirstSaveFlags))
            {
                return;
            }

            // Operations that don't write the operate log take no snapshot.
            if (!FormOperation.WriteOperateLog)
            {
                return;
            }

            // The flag is set before the SelectedRows check, so with null rows the after handler
            // runs but finds no snapshot and changes no message.
            _isModifyAndWriteLog = true;
            //保存执行计划的变化
            if (e.SelectedRows != null)
            {
                ScheduleReader reader = new ScheduleReader();
                foreach (var row in e.SelectedRows)
                {
                    // The primary key is turned into text and used as the schedule type id for the
                    // lookup.
                    object pkValue = OrmUtils.GetPrimaryKeyValue(row.DataEntity, true);
                    // The snapshot is added even if the reader returns null; the FirstOrDefault
                    // lambda in the after handler would then dereference it.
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

            // Set only by the before handler, which means operation 8 with logging and no
            // FirstSaveFlag.
            if (!_isModifyAndWriteLog)
            {
                return;
            }

            //没有任何操作变化
            if (this.OperationResult == null)
            {
                return;
            }

            // Each result is handled separately, and only the ones that match a snapshot get a
            // message.
            List<OperateResult> lstOper = this.OperationResult.OperateResult.ToList();
            ScheduleReader reader = new ScheduleReader();

            // When the field isn't found, the cast gives null and interval units are shown as the
            // enum's ToString text.
            ComboField ufExecuteIntervalUnit = this.BusinessInfo.GetField("FEXECUTEINTERVALUNIT") as ComboField;

            foreach (OperateResult oper in lstOper)
            {
                // Results with no key or that failed keep their ExtraMessage as it was.
                if (oper.PKValue == null || !oper.SuccessStatus)
                {
                    continue;
                }

                // A result whose key was not among the selected rows has no old state to compare,
                // so it is skipped.
                Schedule oldSchedule = _lstModifySchedule.FirstOrDefault(x => x.ScheduleTypeId == (oper.PKValue).ToString());
                if (oldSchedule == null)
                {
                    continue;
                }

                string scheduleTypeId = oper.PKValue.ToString();
                Schedule newSchedule = reader.GetScheduleByTypeId(this.Context, scheduleTypeId);

                StringBuilder sbExtraMessage = new StringBuilder();

                string newName = ObjectUtils.Object2String(newSchedule.Name);
                string oldName = ObjectUtils.Object2String(oldSchedule.Name);

                // A rename to an empty name isn't reported; for example old "Daily" and new ""
                // give no name line.
                if (newName != oldName && newName != "")
                {
                    string changeName = string.Format(
                                    ResManager.LoadKDString("名称已修改：修改前【{0}】，修改后【{1}】", "00215142000003935", SubSystemType.BOS),
                                    oldName, newName);
                    sbExtraMessage.AppendLine(changeName);
                }

                // With the combo field available, both values are cast to int and shown by their
                // item names instead of the enum identifiers.
                if (newSchedule.ExecuteIntervalUnit != oldSchedule.ExecuteIntervalUnit)
                {
                    string oldValue = oldSchedule.ExecuteIntervalUnit.ToString();
                    string newValue = newSchedule.ExecuteIntervalUnit.ToString();
                    if (ufExecuteIntervalUnit != null)
                    {
                        oldValue = ufExecuteIntervalUnit.GetEnumItemName((int)oldSchedule.ExecuteIntervalUnit);
                        newValue = ufExecuteIntervalUnit.GetEnumItemName((int)newSchedule.ExecuteIntervalUnit);
                    }
                    string msghis = string.Format(
                                    ResManager.LoadKDString("间隔单位已修改：修改前【{0}】，修改后【{1}】", "00215142000003936", SubSystemType.BOS),
                                    oldValue, newValue);
                    sbExtraMessage.AppendLine(msghis);
                }

                if (newSchedule.ExecuteInterval != oldSchedule.ExecuteInterval)
                {
                    string msghis = string.Format(
                                    ResManager.LoadKDString("间隔时间已修改：修改前【{0}】，修改后【{1}】", "00215142000003937", SubSystemType.BOS),
                                    oldSchedule.ExecuteInterval.ToString(), newSchedule.ExecuteInterval.ToString());
                    sbExtraMessage.AppendLine(msghis);
                }

                if (newSchedule.ExecuteTime != oldSchedule.ExecuteTime)
                {
                    string msghis = string.Format(
                                    ResManager.LoadKDString("执行时间已修改：修改前【{0}】，修改后【{1}】", "00215142000003938", SubSystemType.BOS),
                                    oldSchedule.ExecuteTime.ToString(), newSchedule.ExecuteTime.ToString());
                    sbExtraMessage.AppendLine(msghis);
                }

                if (newSchedule.Cron != oldSchedule.Cron)
                {
                    string msghis = string.Format(
                                    ResManager.LoadKDString("Cron表达式已修改：修改前【{0}】，修改后【{1}】", "00215142000004045", SubSystemType.BOS),
                                    oldSchedule.Cron, newSchedule.Cron);
                    sbExtraMessage.AppendLine(msghis);
                }
                // Assigned for every matched result, so a schedule with no differences gets an
                // empty string.
                oper.ExtraMessage = sbExtraMessage.ToString();
            }
        }
    }
}
