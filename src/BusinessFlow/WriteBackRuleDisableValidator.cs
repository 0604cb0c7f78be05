/*
 * Blocks disabling a write-back rule when a model extension setting marks that rule as not to be
 * disabled. For each record with an Id, StartCheck looks up a setting entry keyed by the rule Id
 * whose value is '1'. It reads that entry's message in the user's locale and adds an error when
 * such an entry exists.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;

namespace Kingdee.BOS.App.ServicePlugIn.BusinessFlow
{
    /// <summary>
    /// 反写规则禁用校验
    /// </summary>
    class WriteBackRuleDisableValidator : AbstractValidator
    {
        /// <summary>
        /// 校验标识
        /// </summary>
        public override string EntityKey
        {
            get
            {
                return "FBillHead";
            }
        }

        /// <summary>
        /// 校验事件
        /// </summary>
        /// <param name="dataEntities"></param>
        /// <param name="validateContext"></param>
        /// <param name="ctx"></param>
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            foreach (ExtendedDataEntity dataEntity in dataEntities)
            {
                StartCheck(dataEntity, validateContext, ctx);
            }
        }

        /// <summary>
        /// 执行检查
        /// </summary>
        private void StartCheck(ExtendedDataEntity dataEntity, ValidateContext validateContext, Context ctx)
        {
            // Records without data or without an Id have nothing to look up and pass.
            if (dataEntity.DataEntity == null || !dataEntity.DataEntity.Contains("Id"))
            {
                return;
            }
            var msg = null as string;
            var ruleId = ObjectUtils.GetString(dataEntity.DataEntity["Id"]);
            // The left join keeps the setting row even when it has no text for the user's locale;
            // FMESSAGE is then null.
            var sql = @"SELECT TOP 1 B.FMESSAGE FROM T_BAS_MODELEXTSETTINGENTRY A 
LEFT JOIN T_BAS_MODELEXTSETTINGENTRY_L B ON A.FENTRYID = B.FENTRYID AND B.FLOCALEID = @FLOCALEID 
WHERE A.FKEY = @KEY AND A.FVALUE = '1'";
            var pars = new List<SqlParam>()
            {
                new SqlParam("@KEY", KDDbType.String, ruleId),
                new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID),
            };
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, pars))
            {
                // No matching row means the rule may be disabled: msg stays null and no error is
                // added.
                if (reader.Read())
                {
                    var message = ObjectUtils.GetString(reader["FMESSAGE"]);
                    // A blank configured message falls back to a default localized text, so a
                    // matched row always yields an error.
                    if (string.IsNullOrWhiteSpace(message))
                    {
                        msg = ResManager.LoadKDString("该反写规则禁止禁用", "00215142000009724", SubSystemType.BOS);
                    }
                    else
                    {
                        msg = message;
                    }
                }
            }
            if (string.IsNullOrWhiteSpace(msg))
            {
                return;
            }
            dataEntity.DataEntity.TryGetValue("Name", out var name);
            // Error code E5, keyed by the rule Id, with the rule Name (if loaded) in the title.
            var error = new ValidationErrorInfo(
                "",
                ruleId,
                dataEntity.DataEntityIndex,
                dataEntity.RowIndex,
                "E5",
                msg,
                string.Format(ResManager.LoadKDString("禁用：{0}", "00215142000005672", SubSystemType.BOS), ObjectUtils.GetString(name)),
                ErrorLevel.Error);
            validateContext.AddError(dataEntity.DataEntity, error);
        }
    }
}
