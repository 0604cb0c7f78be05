/*
 * Server plug-in for the status operations of write-back rules. IsUnForbid picks the path. For
 * UnForbid it loads FName and FTargetFormId and adds WriteBackRuleValidator; for any other
 * operation it adds WriteBackRuleDisableValidator. After the transaction it stamps a new FVersion
 * on the affected rules and updates the version of forms of that type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core;

namespace Kingdee.BOS.App.ServicePlugIn.BusinessFlow
{
    /// <summary>
    /// 反写规则，状态设置，服务端插件
    /// </summary>
    [Description("反写规则，状态设置，服务端插件")]
    public class WriteBackRuleStatusPlugIn : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// 添加预先受影响的属性
        /// </summary>
        /// <param name="e"></param>
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            if (this.IsUnForbid())
            {
                // WriteBackRuleValidator reads the target form and the rule data, so these fields
                // must be loaded for the operation.
                e.FieldKeys.Add("FName");
                e.FieldKeys.Add("FTargetFormId");
            }
        }

        /// <summary>
        /// 添加校验器
        /// </summary>
        /// <param name="e"></param>
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            if(this.IsUnForbid())
            {
                e.Validators.Add(new WriteBackRuleValidator());
            }
            else
            {
                e.Validators.Add(new WriteBackRuleDisableValidator());
            }
        }

        /// <summary>
        /// 更新归属版本
        /// </summary>
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            if (e.DataEntitys == null || e.DataEntitys.Count() == 0)
            {
                return;
            }
            //更新FVERSION字段以使相应的单据缓存、版本号失效
            List<string> ids = e.DataEntitys.Select(p => Convert.ToString(p[0])).ToList();
            if (ids.Count == 0)
            {
                return;
            }
            // Ids go into an IN list with single quotes doubled; the version is passed as a
            // parameter and is the current tick count, so each run writes a new value.
            var sql = $"UPDATE T_BF_WRITEBACKRULE SET FVersion = @FVersion WHERE FId IN ('{string.Join("','", ids.Select(id => id.Replace("'", "''")))}')";
            var sqlParams = new List<SqlParam>();
            sqlParams.Add(new SqlParam("@FVersion", System.Data.DbType.String, DateTime.Now.Ticks.ToString()));
            DBUtils.Execute(this.Context, sql, sqlParams);
            //把归属于此类型的所有版本强制变更
            FormDBUtils.UpdateFormTypeVersion(ids.ToArray(), this.Context, 780, "T_BF_WRITEBACKRULE");
        }

        /// <summary>
        /// 是否是反禁用操作
        /// </summary>
        /// <returns></returns>
        private bool IsUnForbid()
        {
            var result = false;
            // The operation code is compared case-insensitively; with no FormOperation the result
            // is false.
            if (this.FormOperation != null && StringUtils.EqualsIgnoreCase(this.FormOperation.Operation, "UnForbid"))
            {
                result = true;
            }
            return result;
        }
    }
}
