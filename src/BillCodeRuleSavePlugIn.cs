/*
 * Keeps code-rule tables consistent with the rules being written. Before the transaction work, it
 * raises stored serial maxima that fall below a rule's new seed. After the work, it does three
 * things. It keeps only one default rule per form and bumps that form's version. It lengthens
 * stored serial lengths that are shorter than the rule's serial segment. Finally, for each
 * distinct form it refreshes the org-control type and drops the auto-repair cache. The serial
 * segment is the first entry row whose ProjectType is 16.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.BillGlobalParam;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.BillCodeRule;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.ServicePlugIn
{
    /// <summary>
    /// 编码规则保存操作服务插件
    /// </summary>
    [System.ComponentModel.Description("编码规则保存操作服务插件")]
    [HotUpdate]
    public class BillCodeRuleSavePlugIn : AbstractOperationServicePlugIn
    {
        public override void BeginOperationTransaction(BeginOperationTransactionArgs e)
        {
            // Here the base hook runs before this plug-in's own work; in the end hook it runs
            // last.
            base.BeginOperationTransaction(e);
            //1、更新流水号
            if (!e.DataEntitys.Any())
                return;
            foreach (var entity in e.DataEntitys)
            {
                var snRows = entity["BillCodeRuleEntry"] as DynamicObjectCollection;
                if (snRows == null)
                    continue;

                // Only the first ProjectType 16 row with a positive Seed drives the update. A rule
                // whose serial row has Seed 0, or has no such row, is left alone.
                var snRow = snRows.FirstOrDefault(row => Convert.ToInt32(row["ProjectType"]) == 16
                    && Convert.ToDecimal(row["Seed"]) > 0);
                if (snRow == null)
                    continue;

                var seedNum = Convert.ToDecimal(snRow["Seed"]);     // 种子值
                var increment = Convert.ToDecimal(snRow["Increment"]);      // 流水增量
                var ruleId = Convert.ToString(entity["Id"]);

                // 先查询需要更新的流水号
                var strSQL = " SELECT FCODEID, FNUMMAX FROM T_BAS_BILLCODES WHERE FRULEID=@RuleID ";
                var paraValues = new List<SqlParam>() { new SqlParam("@RuleID", KDDbType.AnsiString, ruleId) };
                var dbService = new DBService();
                var codeSet = new HashSet<string>();
                // The reader is read to the end and disposed before the UPDATE runs on the same
                // service instance.
                using (var reader = dbService.ExecuteReader(this.Context, strSQL, paraValues))
                {
                    while (reader.Read())
                    {
                        var maxNum = DBReaderUtils.GetValue<decimal>(reader, "FNUMMAX");
                        // Target is seed minus increment. For example, Seed 100 and Increment 1
                        // give 99: a stored FNUMMAX of 40 is collected and later set to 99, while
                        // 150 is left as is.
                        if (maxNum < seedNum - increment)
                            codeSet.Add(DBReaderUtils.GetValue<string>(reader, "FCODEID"));
                    }
                }

                if (codeSet.Any())      // 修改了“种子值”且存在待修改的流水号
                {
                    // The target number is written into the text, and each code ID is wrapped in
                    // single quotes with inner quotes doubled. For example, codes A1 and B'2 give
                    // IN ('A1','B''2').
                    strSQL = string.Format(" UPDATE T_BAS_BILLCODES SET FNUMMAX={0} WHERE FCODEID IN ({1}) ",
                        seedNum - increment, string.Join(",", codeSet.Select(code => "'" + (code ?? "").Replace("'", "''") + "'")));
                    dbService.Execute(this.Context, strSQL, paraValues);
                }
            }
        }

        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            // 2、更新默认方案
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // Only entities with IsDefault above zero take part. A later entity for the same form
            // overwrites an earlier one in dict, so at most one default rule per form survives.
            foreach (var item in e.DataEntitys)
            {
                var isDefault = Convert.ToInt16(item["IsDefault"]);
                if (isDefault <= 0)
                    continue;

                var ruleId = item["Id"].ToString();
                var billObj = item["BillFormID"] as DynamicObject;
                // BillFormID may be a referenced object carrying Id or already a plain string.
                var billFormId = billObj != null ? billObj["Id"].ToString() : item["BillFormID"].ToString();
                // 标识为启用的编码规则方案
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(billFormId) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(ruleId))
                    dict[billFormId] = ruleId;
            }

            // 2.1 更新同单据下其他启用的编码规则标识为未启用
            string formId, defaultRuleId;
            foreach (var keyValue in dict)
            {
                formId = keyValue.Key;
                defaultRuleId = keyValue.Value;
                // Resets FISDEFAULT on every other rule of that form and leaves the chosen rule's
                // row untouched. For example, form F with rules R1 (chosen) and R2 ends with R2 at
                // 0.
                var sql = "UPDATE T_BAS_BILLCODERULE SET FISDEFAULT = 0 WHERE FBILLFORMID=@FBILLFORMID AND FRULEID <> @FRULEID";
                var objs = new List<SqlParam>() { new SqlParam("@FBILLFORMID", KDDbType.AnsiString, formId), new SqlParam("@FRULEID", KDDbType.AnsiString, defaultRuleId) };
                var dbService = new DBService();
                dbService.Execute(this.Context, sql, objs);
                // 更新元数据版本，从而失效元数据
                FormDBUtils.UpdateFormTypeVersion(new string[1] { formId }, this.Context);
            }

            // 3、更新编号长度（当长度不足时）
            foreach (var item in e.DataEntitys)
            {
                var ruleId = item["Id"];
                var snRows = item["BillCodeRuleEntry"] as DynamicObjectCollection;
                if (snRows == null)
                    continue;

                // Unlike the begin hook, any ProjectType 16 row qualifies here regardless of Seed;
                // a missing ProjectType counts as 0.
                var snRow = snRows.FirstOrDefault(r => ObjectUtils.Object2Int(r["ProjectType"], 0) == 16);
                if (snRow == null)
                    continue;

                // 长度不足的情况下更新长度
                var updSql = "UPDATE T_BAS_BILLCODES SET FLENGTH = @FLENGTH WHERE FRULEID = @FRULEID AND FLENGTH < @FLENGTH";
                // The FLENGTH < @FLENGTH condition only grows lengths. A Length of 6 turns a
                // stored 4 into 6 and leaves 8 alone. A missing Length becomes 0, which matches no
                // row.
                var paras = new List<SqlParam>()
                {
                    new SqlParam("@FLENGTH", KDDbType.Int32, ObjectUtils.Object2Int(snRow["Length"], 0)),
                    new SqlParam("@FRULEID", KDDbType.AnsiString, ruleId)
                };
                DBUtils.Execute(this.Context, updSql, paras);
            }

            // 4、自动修复Cache 标记刷新
            HashSet<string> formIdSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // A case-insensitive set so each form is refreshed once even if several saved rules
            // point to it.
            foreach (DynamicObject dynamicObject in e.DataEntitys)
            {
                var formIdObj = dynamicObject["BillFormID"] as DynamicObject;
                var formIdStr = formIdObj != null ? ObjectUtils.GetString(formIdObj["Id"])
                    : ObjectUtils.GetString(dynamicObject["BillFormID"]);
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(formIdStr))
                    formIdSet.Add(formIdStr);
            }
            // 刷新全局修单参数
            ISystemParameterService systemParameterService = ServiceHelper.GetService<ISystemParameterService>();
            IBillNoRuleService billNoRuleService = ServiceHelper.GetService<IBillNoRuleService>();
            IBillNoRepairService repairService = ServiceHelper.GetService<IBillNoRepairService>();
            foreach (var item in formIdSet)
            {
                var isCtrlOrg = false;
                // If the form has no global bill parameter, isCtrlOrg stays false and
                // UpdateCtrlType receives false.
                var parameterObject = systemParameterService.LoadBillGlobalParameterWithCache(this.Context, new string[1] { item }).FirstOrDefault();
                if (parameterObject != null)
                {
                    var billParameter = new BillGlobalParameter(parameterObject);
                    isCtrlOrg = billParameter.IsOrgCtrlBillCode;
                }
                // 刷新组织隔离设置元数据
                billNoRuleService.UpdateCtrlType(this.Context, item, isCtrlOrg);
                // 清除修单Cache
                repairService.RemoveFormIsAutoRepairCache(this.Context, item);
            }

            // The base hook runs only after all four steps.
            base.EndOperationTransaction(e);
        }
    }
}
