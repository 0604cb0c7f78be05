/*
 * Enforces one rule on saving base-data control policies: a target organization cannot be dropped
 * from a policy while automatic allocation for that base-data type and creation organization is
 * still in progress for it. A validator compares each policy's stored target organizations with
 * the submitted ones and adds a fatal error for each removed organization found in in-progress
 * allocation logs. Policies without a target-organization collection fall back to a check on the
 * creation organization alone. The operation runs without transactions. After it runs, the policy
 * cache for each saved entity is cleared, then the organization filter cache once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.App.Core;
using Kingdee.BOS;
using Kingdee.BOS.Core;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.ServicePlugIn.Organization
{
    /// <summary>
    /// 保存基础资料策略控制服务插件
    /// </summary>
    [Description("基础资料控制策略保存服务插件")]
    public class BaseDataControlPolicySaveServicePlugIn : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// Gets each policy's saved target organizations from T_ORG_BDCtrlTOrgEntry and diffs them
        /// against the submitted entries, so only removals are checked against the allocation logs.
        /// </summary>
        private class DeleteBaseDataControlPolicyValidator : AbstractValidator
        {
            /// <summary>
            /// Returns true when at least one detail row has status 'I' and its log header, also
            /// 'I', matches this form type, for this creation organization, whatever its allocation
            /// target. A count of zero gives false.
            /// </summary>
            private bool InSyncAllocate(Context ctx, string formId, long createOrgId)
            {
                bool iResult = false;
                int count = 0;

                StringBuilder sSql_CheckSyncLog = new StringBuilder();
                sSql_CheckSyncLog.AppendLine(
                   @"SELECT COUNT(1) as FSyncCount
                                FROM 
                                    (select FID,FObjectTypeId 
                                        from T_ORG_AUTOALLOCLOGINFO 
                                        where FObjectTypeId=@formId and FRUNSTATUS='I') T0
                                    JOIN 
                                    (select FID,FDetailObjectTypeId,FDetailObjectId,FCreateOrgId,FAllocateOrgId 
                                        from T_ORG_AUTOALLOCLOGDETAIL 
                                        where FDetailStatus='I' and FCreateOrgId=@createOrgId) T1
                                    ON T0.FID=T1.FID
                               ");

                // Values go in as bound parameters: the form id as an ANSI string and the
                // organization id as Int64.
                SqlParam[] param =
                {
                       new SqlParam("@formId", KDDbType.AnsiString, formId)
                       ,new SqlParam("@createOrgId", KDDbType.Int64, createOrgId)
                };
                using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, sSql_CheckSyncLog.ToString(), param.ToList()))
                {
                    // COUNT(1) yields exactly one row, so this assigns once; count stays 0 only if
                    // no row comes back.
                    while (dataReader.Read())
                    {
                        count = DBReaderUtils.GetValue<int>(dataReader, "FSyncCount");
                    }
                    dataReader.Close();
                }
                if (count > 0)
                {
                    iResult = true;
                }
                return iResult;
            }

            /// <summary>
            /// Returns one name per in-progress detail row whose allocation organization is in
            /// targetOrgIds. An organization with several such rows appears several times, and the
            /// caller raises one error per entry.
            /// </summary>
            private List<string> GetInSyncAllocateOrgNames(Context ctx, string formId, long createOrgId, List<long> targetOrgIds)
            {
                StringBuilder sSql_CheckSyncLog = new StringBuilder();
                // Builds a subquery over the @IDS array parameter; the EXISTS clause refers to its
                // rows as b.FID and matches them to FAllocateOrgId. The only caller passes a
                // non-empty list, because it skips the call when nothing was removed.
                string includeIdsSql = StringUtils.GetSqlWithCardinality(targetOrgIds.Count(), "@IDS");
                sSql_CheckSyncLog.AppendLine(
                    $@"SELECT T2.FName
                                FROM 
                                    (select FID,FObjectTypeId 
                                        from T_ORG_AUTOALLOCLOGINFO 
                                        where FOBJECTTYPEID=@FOBJECTTYPEID and FRUNSTATUS='I'
                                    ) T0
                                    JOIN 
                                    (select FID,FDetailObjectTypeId,FDetailObjectId,FCreateOrgId,FAllocateOrgId 
                                        from T_ORG_AUTOALLOCLOGDETAIL 
                                        where FDetailStatus='I' and FCREATEORGID=@FCREATEORGID 
                                        and EXISTS ({includeIdsSql} WHERE b.FID=T_ORG_AUTOALLOCLOGDETAIL.FAllocateOrgId) 
                                    ) T1 ON T0.FID=T1.FID
                                    LEFT JOIN T_ORG_ORGANIZATIONS_L T2 on T1.FAllocateOrgId=T2.FOrgId
                                WHERE t2.FlocaleId=@FLOCALEID
                               ");

                SqlParam[] param =
                {
                       new SqlParam("@FOBJECTTYPEID", KDDbType.AnsiString, formId)
                       ,new SqlParam("@FCREATEORGID", KDDbType.Int64, createOrgId)
                       ,new SqlParam("@IDS", KDDbType.Int64Array, targetOrgIds.ToArray()),
                       new SqlParam("@FLOCALEID", KDDbType.Int32, base.Context.UserLocale.LCID),            
                };

                List<string> ret = new List<string>();
                using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, sSql_CheckSyncLog.ToString(), param.ToList()))
                {
                    while (dataReader.Read())
                    {
                        string name = DBReaderUtils.GetValue<string>(dataReader, "FName");
                        ret.Add(name);
                    }
                    dataReader.Close();
                }
                return ret;
            }

            /// <summary>
            /// Reads the policy's currently stored target organization ids. The HashSet collapses
            /// repeated rows, and a policy with no stored entries yields an empty set.
            /// </summary>
            private HashSet<long> GetTargetOrgIds(Context ctx, string policyId)
            {
                HashSet<long> iResult = new HashSet<long>();
                StringBuilder sSql_GetTargetOrgIds = new StringBuilder();
                sSql_GetTargetOrgIds.AppendLine("select FTargetOrgId from T_ORG_BDCtrlTOrgEntry where FPolicyId=@policyId ");
                SqlParam[] param =
                {
                       new SqlParam("@policyId", KDDbType.AnsiString, policyId)
                };

                using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, sSql_GetTargetOrgIds.ToString(), param.ToList()))
                {
                    while (dataReader.Read())
                    {
                        long orgId = DBReaderUtils.GetValue<long>(dataReader, "FTargetOrgId");
                        iResult.Add(orgId);
                    }
                    dataReader.Close();
                }
                return iResult;
            }

            public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
            {
                foreach (var item in dataEntities)
                {
                    // These reads rely on the creation organization and base-data type being
                    // loaded, which OnPreparePropertys ensures by adding their field keys.
                    string policyId = item.DataEntity["Id"].ToString();
                    string formId = item["BaseDataType_Id"].ToString();
                    string fName = (item.DataEntity["BaseDataType"] as DynamicObject)["Name"].ToString();
                    long createOrgId = Convert.ToInt64(item["CreateOrg_Id"]);
                    string createOrgName = (item.DataEntity["CreateOrg"] as DynamicObject)["Name"].ToString();

                    // 防止修改的情况，当目标组织发生变化的情况，只删除目标组织发生变化的部分
                    if (DynamicObjectUtils.Contains(item.DataEntity, "TargetOrgEntrys"))
                    {
                        // Example: stored {100, 200, 300} and submitted {100, 300, 400} give
                        // removed {200}. Only 200 is checked, and the added 400 needs no check.
                        var oldTargetOrgIds = GetTargetOrgIds(ctx, policyId);
                        var newTargetOrgIds = new HashSet<long>();
                        var targetOrgs = item.DataEntity["TargetOrgEntrys"] as DynamicObjectCollection;
                        foreach (DynamicObject targetOrg in targetOrgs)
                        {
                            var targetOrgId = Convert.ToInt64(targetOrg["TargetOrg_Id"]);
                            newTargetOrgIds.Add(targetOrgId);
                        }

                        // 构建移除的目标组织ID列表
                        var removedTargetOrgIds = new HashSet<long>();
                        foreach (var oldTargetOrgId in oldTargetOrgIds)
                        {
                            if (!newTargetOrgIds.Contains(oldTargetOrgId))
                            {
                                removedTargetOrgIds.Add(oldTargetOrgId);
                            }
                        }

                        // Nothing was removed, so the entity passes without any database check,
                        // and the legacy branch below is not reached either.
                        if (removedTargetOrgIds.Count == 0)
                        {
                            continue;
                        }

                        // Each returned name adds its own fatal error, so one policy can collect
                        // several errors.
                        var inSyncAllocateOrgNames = GetInSyncAllocateOrgNames(ctx, formId, createOrgId, removedTargetOrgIds.ToList());
                        foreach (var inSyncOrgName in inSyncAllocateOrgNames)
                        {
                            string claimText = string.Format(ResManager.LoadKDString("基础资料：{0} 的分配目标组织为 {1} 的控制策略不能删除，因为存在同步中的数据在使用此控制策略", "00215142030033756", SubSystemType.BOS, new object[0]), fName, inSyncOrgName);
                            // The form id fills the id slots of the error, and the entity and row
                            // indexes tie it back to the submitted row.
                            ValidationErrorInfo errorInfo = new ValidationErrorInfo(formId, formId, item.DataEntityIndex, item.RowIndex, formId, claimText, "删除基础资料控制策略", ErrorLevel.FatalError /* 默认为失败级别，警告打印级别可能有问题 */);
                            validateContext.AddError(item.DataEntity, errorInfo);
                        }
                    }
                    // 旧模式（以创建组织为粒度设置的行为，目前已作废）
                    else if (InSyncAllocate(ctx, formId, createOrgId))
                    {
                        // This branch runs only when the entity has no TargetOrgEntrys property.
                        // It blocks the policy if anything for the creation organization is still
                        // in progress, with no target-level detail. This message text is built
                        // inline, not loaded from resources.
                        string claimText = $"基础资料：{fName} 的创建组织为 {createOrgName} 的控制策略不能删除，因为存在同步中的数据在使用此控制策略";
                        ValidationErrorInfo errorInfo = new ValidationErrorInfo(formId, formId, item.DataEntityIndex, item.RowIndex, formId, claimText, "删除基础资料控制策略",
                           ErrorLevel.FatalError /* 默认为失败级别，警告打印级别可能有问题 */);
                        validateContext.AddError(item.DataEntity, errorInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the creation organization and base-data type to the loaded fields, since both the
        /// validator and the cache clearing read them.
        /// </summary>
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            // 目前提交的表单字段里面no获取创建组织（这里虽然静态数据包里面有该字段，但是没有这样提交）
            e.FieldKeys.Add("FCreateOrgId");
            e.FieldKeys.Add("FBaseDataTypeId");
            base.OnPreparePropertys(e);
        }

        /// <summary>
        /// Turns off both the single and batch transaction, so the operation's writes are not
        /// wrapped in a transaction and do not hold locks across the whole save.
        /// </summary>
        public override void OnPrepareOperationServiceOption(OnPrepareOperationServiceEventArgs e)
        {
            // 禁用事务
            // 基础资料控制策略代码中的TStatement直接使用full update delete导致大量的锁等待
            e.SupportTransaction = false;
            e.SurportBatchTransaction = false;
            base.OnPrepareOperationServiceOption(e);
        }

        /// <summary>
        /// Clears the cached policy keyed by each entity's creation organization and base-data
        /// type, then the organization filter cache once, so later reads reflect the saved
        /// policies.
        /// </summary>
        public override void AfterExecuteOperationTransaction(AfterExecuteOperationTransaction e)
        {
            var orgService = new Core.OrganizationService();
            foreach (DynamicObject item in e.DataEntitys)
            {
                orgService.ClearBDControlPolicyCache(base.Context, Convert.ToInt64(item["CreateOrg_Id"]), item["BaseDataType_Id"].ToString());
            }
            orgService.ClearOrgFilterCache(Context);
            base.AfterExecuteOperationTransaction(e);
        }

        /// <summary>
        /// Binds the validator to the first entity in BusinessInfo.Entrys, so Validate receives
        /// rows of that entity.
        /// </summary>
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            base.OnAddValidators(e);
            var validator = new DeleteBaseDataControlPolicyValidator
            {
                EntityKey = this.BusinessInfo.Entrys[0].Key
            };

            e.Validators.Add(validator);
        }
    }
}
