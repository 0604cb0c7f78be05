/*
 * Before a password policy save is written, compares the incoming policy, read from the first data
 * entity, with the stored SEC_PasswordPolicy parameter and adjusts the password expiry columns of
 * T_SEC_USER. Switching the validity or modify check from off to on moves users' dates forward to
 * today plus the configured days; switching it from on to off sets that column to null for every
 * user. When no policy is stored yet, only the checks enabled in the new policy are applied. Flags
 * left unchanged leave user data untouched, even if their day counts change.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.BusinessEntity.UserManager;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.ServicePlugIn.UserManage
{
    /// <summary>
    /// 密码策略，保存事务插件
    /// </summary>
    public class PasswordPolicySavePlugIn : AbstractOperationServicePlugIn
    {
        public override void BeginOperationTransaction(BeginOperationTransactionArgs e)
        {
            ResetPasswordValid(e);
            base.BeginOperationTransaction(e);
        }

        /// <summary>
        /// Only the first data entity is read as the new policy.
        /// </summary>
        private void ResetPasswordValid(BeginOperationTransactionArgs e)
        {
            //新密码策略
            PasswordPolicy newPolicy = new PasswordPolicy(e.DataEntitys[0]);
            PasswordPolicy oldPolicy = null;
            SystemParameterService paramService = new SystemParameterService();

            // A null result means the tenant has no saved policy yet.
            object oldPolicyDy = paramService.GetParamter(this.Context, 0, 0, "SEC_PasswordPolicy", string.Empty, 0);
            if (oldPolicyDy != null)
            {
                oldPolicy = new PasswordPolicy(oldPolicyDy as DynamicObject);
            }

            //第一次新增租户密码策略，直接保存
            if (oldPolicy == null)
            {
                if (newPolicy.EnableValid)
                {
                    SetValidDate(newPolicy);
                }

                if (newPolicy.EnableModify)
                {
                    SetModifyValidDate(newPolicy);
                }

                return;
            }

            // Acts only on an off-to-on change of the validity check.
            if (!oldPolicy.EnableValid && newPolicy.EnableValid)
            {
                SetValidDate(newPolicy);
            }

            if (!oldPolicy.EnableModify && newPolicy.EnableModify)
            {
                SetModifyValidDate(newPolicy);
            }


            // On-to-off changes clear the column rather than leaving stale expiry dates.
            if (oldPolicy.EnableValid && !newPolicy.EnableValid)
            {
                SetEmptyValidDate(newPolicy);
            }

            if (oldPolicy.EnableModify && !newPolicy.EnableModify)
            {
                SetEmptyModifyValidDate(newPolicy);
            }
        }

        private void SetEmptyValidDate(PasswordPolicy newPolicy)
        {
            // No WHERE clause, so the validity date is cleared on every user row.
            string sql = "UPDATE {0} SET {1} = null";
            sql = string.Format(sql, "T_SEC_USER",
                "FPWDVALIDDATE");
            DBService dbService = new DBService();
            dbService.Execute(this.Context, sql);
        }

        private void SetEmptyModifyValidDate(PasswordPolicy newPolicy)
        {
            // Same as the validity clear, but for the modify date column.
            string sql = "UPDATE {0} SET {1} = null";
            sql = string.Format(sql, "T_SEC_USER",
                "FPWDMODIFYVALIDDATE");
            DBService dbService = new DBService();
            dbService.Execute(this.Context, sql);
        }

        private void SetValidDate(PasswordPolicy newPolicy)
        {
            // Deadline is today plus ValidDays; e.g. 90 days means 90 days from today at midnight.
            DateTime newDate = DateTime.Today.AddDays(newPolicy.ValidDays);
            // Only moves dates forward: null dates and dates earlier than the new deadline are
            // replaced, while later dates are kept.
            string sql = "UPDATE {0} SET {1} = {2} WHERE {1} IS NULL OR {1} < {2}";
            sql = string.Format(sql, "T_SEC_USER",
                "FPWDVALIDDATE", "@FPWDVALIDDATE");
            List<SqlParam> paras = new List<SqlParam>();
            paras.Add(new SqlParam("@FPWDVALIDDATE", System.Data.DbType.DateTime, newDate));
            DBService dbService = new DBService();
            dbService.Execute(this.Context, sql, paras);
        }
        private void SetModifyValidDate(PasswordPolicy newPolicy)
        {
            // Same rule as SetValidDate, using ModifyDays and the modify date column.
            DateTime newDate = DateTime.Today.AddDays(newPolicy.ModifyDays);
            string sql = "UPDATE {0} SET {1} = {2} WHERE {1} IS NULL OR {1} < {2}";
            sql = string.Format(sql, "T_SEC_USER",
                "FPWDMODIFYVALIDDATE", "@FPWDMODIFYVALIDDATE");
            List<SqlParam> paras = new List<SqlParam>();
            paras.Add(new SqlParam("@FPWDMODIFYVALIDDATE", System.Data.DbType.DateTime, newDate));
            DBService dbService = new DBService();
            dbService.Execute(this.Context, sql, paras);
        }

    }
}
