/*
 * Delete operation plug-in for conflict operation records. It registers
 * NetCtrlMonitorDeleteValidator and has the user, network control, type, description and time
 * fields loaded. After the transaction it rewrites each operate result so that its name is the
 * record's operation description. Each successful result also gets a message built from the
 * display values of the deleted record's referenced base data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.ServicePlugIn.NetworkCtrl
{
    /// <summary>
    /// 冲突操作记录删除操作插件
    /// </summary>
    [System.ComponentModel.Description("冲突操作记录删除操作插件")]
    public class NetCtrlMonitorDeletePlugIn : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// Holds the result object passed to InitializeOperationResult.
        /// </summary>
        private IOperationResult opResult;

        /// <summary>
        /// 添加校验器
        /// </summary>
        /// <param name="e"></param>
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            e.Validators.Add(new NetCtrlMonitorDeleteValidator());
            base.OnAddValidators(e);
        }

        /// <summary>
        /// 初始化操作结果集
        /// </summary>
        /// <param name="result"></param>
        public override void InitializeOperationResult(IOperationResult result)
        {
            base.InitializeOperationResult(result);

            // 记录操作执行过程
            opResult = result;
        }

        /// <summary>
        /// 初始化字段属性信息列表
        /// </summary>        
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            base.OnPreparePropertys(e);

            e.FieldKeys.Add("FNetCtrlID");
            e.FieldKeys.Add("FNetCtrlType");
            e.FieldKeys.Add("FUserId");
            e.FieldKeys.Add("FOperationDesc");
            e.FieldKeys.Add("FTime");

        }

        /// <summary>
        /// 操作操作执行后
        /// </summary>
        /// <param name="e"> 结束之后参数</param>
        public override void AfterExecuteOperationTransaction(AfterExecuteOperationTransaction e)
        {
            base.AfterExecuteOperationTransaction(e);

            // 缓存操作传入的数据，获取时间
            var dicData = new Dictionary<string, DynamicObject>();
            foreach (var item in e.DataEntitys)
            {
                if (item != null)
                {
                    // The key is the entity's first property converted to a string, and it is
                    // matched against each result's PKValue below. An entity with the same key
                    // replaces an earlier one.
                    dicData[ObjectUtils.Object2String(item[0])] = item;
                }
            }

            // 修改操作执行结果
            DynamicObject nowDataEntity = null;
            var netCtrlField = BusinessInfo.GetField("FNetCtrlID") as BaseDataField;
            var netCtrlTypeField = BusinessInfo.GetField("FNetCtrlType") as BaseDataField;
            var userField = BusinessInfo.GetField("FUserId") as BaseDataField;
            // ToArray iterates over a snapshot of the results list while results are being
            // modified.
            foreach (OperateResult item in OperationResult.OperateResult.ToArray())
            {
                if (item == null)
                {
                    continue;
                }

                // Results whose PKValue matches no deleted entity keep their original name and
                // message.
                if (dicData.TryGetValue(ObjectUtils.Object2String(item.PKValue), out nowDataEntity))
                {
                    string operationDesc = System.Convert.ToString(nowDataEntity["OperationDesc"]);
                    // The name is set for failed results too, and only the message depends on
                    // success.
                    item.Name = operationDesc;
                    // 成功删除的提示信息拼接
                    if (!item.PKValueIsNullOrEmpty && item.SuccessStatus && netCtrlField != null && netCtrlTypeField != null && userField != null)
                    {
                        // Placeholders: {0} is the user display name, {1} the operation
                        // description, {2} the network control name, {3} the control type, and {4}
                        // the record time as text. GetRefPropertyValue reads each referenced
                        // object's SrcDisplayFieldName value.
                        item.Message = string.Format(ResManager.LoadKDString("删除“{0}的{1}”的冲突操作记录成功。该网控名称为“{2}”，网控类型为“{3}”，启动时间为“{4}”。", "00215181000005721", SubSystemType.BOS), userField.GetRefPropertyValue(nowDataEntity[userField.PropertyName] as
 DynamicObject, userField.SrcDisplayFieldName), operationDesc,
  netCtrlField.GetRefPropertyValue(nowDataEntity[netCtrlField.PropertyName] as DynamicObject, netCtrlField.SrcDisplayFieldName), netCtrlTypeField.GetRefPropertyValue(nowDataEntity[netCtrlTypeField.PropertyName] as DynamicObject, netCtrlTypeField.SrcDisplayFieldName),
  (nowDataEntity["Time"]).ToString());

                    }
                }

            }
        }

    }
}
