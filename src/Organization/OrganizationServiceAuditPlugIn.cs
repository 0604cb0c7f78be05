/*
 * After an organization audit, makes the accounting policy on each audited organization that
 * organization's default in T_FA_ACCTPOLICYORG. OnPreparePropertys makes sure the policy field is
 * loaded. EndOperationTransaction reads the existing policy rows of the audited organizations. It
 * clears the default flag for organizations that already have a default row or have no policy,
 * then marks a matching row as default or inserts a new default row. All statements run in one
 * batch.
 */
namespace Kingdee.BOS.App.ServicePlugIn.Organization
{
    using Kingdee.BOS.App;
    using Kingdee.BOS.App.Core;
    using Kingdee.BOS.Contracts;
    using Kingdee.BOS.Core;
    using Kingdee.BOS.Core.DynamicForm;
    using Kingdee.BOS.Core.DynamicForm.PlugIn;
    using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Orm.DataEntity;
    using Kingdee.BOS.Util;
    using System;
    using System.Collections.Generic;





    /// <summary>
    /// 组织服务端审核插件
    /// </summary>
    public class OrganizationServiceAuditPlugIn : AbstractOperationServicePlugIn
    {

        /// <summary>
        /// 捕获到的字段
        /// </summary>
        /// <param name="e"></param>
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            // Without this key, AcctpolicyID would not be loaded on the data entities read in
            // EndOperationTransaction.
            e.FieldKeys.Add("FAcctpolicyID");

            base.OnPreparePropertys(e);


        }


        /// <summary>
        /// 描述：事务执行后事件，存组织默认账簿设置
        /// </summary>
        /// <param name="e"></param>
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            // Organizations whose rows all get FISDEFAULT cleared: those with a current default
            // row and those audited without a policy.
            List<long> isDefaultOrgIds = new List<long>();


            List<string> orgAccIds = new List<string>();

            List<DynamicObject> hasOrgsAccYes = new List<DynamicObject>();
            List<DynamicObject> hasOrgsAccNo = new List<DynamicObject>();


            foreach (DynamicObject dobj in e.DataEntitys)
            {
                if (dobj["AcctpolicyID"] != null)
                {
                    // Only organizations with a policy are looked up; their ids are put into the
                    // IN list as quoted string literals.
                    orgAccIds.Add((dobj["Id"]).ToString());
                }
               
            }
           
            string accQry = string.Format(" select FACCTPOLICYID, FISDEFAULT, FACCTORGID from( select Convert(varchar, FACCTPOLICYID) || ':' ||" +
       " Convert(varchar, FACCTORGID) as OrgAcc, FACCTPOLICYID, FISDEFAULT, FACCTORGID from {0} ) t0 where FACCTORGID in ('{1}')", "T_FA_ACCTPOLICYORG", string.Join("','", orgAccIds));


            DynamicObjectCollection dyobjCollection = Kingdee.BOS.App.Data.DBUtils.ExecuteDynamicObject(this.Context, accQry);
            foreach (var item in dyobjCollection)
            {
                
                // Contains keeps each organization once, even when it has several default rows.
                if (!isDefaultOrgIds.Contains(Convert.ToInt64(item["FACCTORGID"].ToString())) && item["FISDEFAULT"].ToString().EqualsIgnoreCase("1"))
                {
                    isDefaultOrgIds.Add(Convert.ToInt64(item["FACCTORGID"].ToString()));
                }
            }
            foreach (var item in e.DataEntitys)
            {
                if (item["AcctpolicyID"] == null)
                {
                    isDefaultOrgIds.Add(Convert.ToInt64(item["Id"].ToString()));
                }
                else
                {
                    bool matched = false;
                    foreach (var itemAcc in dyobjCollection)
                    {
                        // An organization goes to hasOrgsAccYes only when a row with both its
                        // policy and its own id exists; otherwise a new row is inserted for it.
                        if (Convert.ToInt64(((DynamicObject)item["AcctpolicyID"])["Id"]) == Convert.ToInt64(itemAcc["FACCTPOLICYID"].ToString())
                            && Convert.ToInt64(item["Id"].ToString()) == Convert.ToInt64(itemAcc["FACCTORGID"].ToString()))
                        {
                            hasOrgsAccYes.Add(item);
                            matched = true;
                            break;
                        }

                    }
                    if (!matched)
                    {
                        hasOrgsAccNo.Add(item);
                    }
                }



            }

            List<string> orgAccSqlList = new List<string>();
            SequenceReader sequence = new SequenceReader(this.Context);

            if (isDefaultOrgIds.Count > 0)
            {
                // The reset is added first, so the batch clears an organization's old default
                // before the matching row is set. Example: organization 100 with policy 7 and rows
                // (7,100,'0') and (8,100,'1') ends with (7,100,'1') and (8,100,'0').
                orgAccSqlList.Add(string.Format(" update {0} set FISDEFAULT = '0' where FACCTORGID in ({1}) ", "T_FA_ACCTPOLICYORG", string.Join(",", isDefaultOrgIds)));
            }

            if (hasOrgsAccYes.Count > 0)
            {
                foreach (var item in hasOrgsAccYes)
                {
                    orgAccSqlList.Add(string.Format(" update {0} set FISDEFAULT = '1' where FACCTORGID = {1} and FACCTPOLICYID = {2} ", "T_FA_ACCTPOLICYORG", item["Id"], ((DynamicObject)item["AcctpolicyID"])["Id"]));
                }
            }
            if (hasOrgsAccNo.Count > 0)
            {
                // One key per new row, taken from the T_BAS_ITEM sequence and paired with
                // hasOrgsAccNo by index; new rows are written as default and audited.
                long[] keys = sequence.GetSequence<long>("T_BAS_ITEM", hasOrgsAccNo.Count).ToArray();
                for (int i = 0; i < hasOrgsAccNo.Count; i++)
                {
                    long key = keys[i];
                    var item = hasOrgsAccNo[i];

                    orgAccSqlList.Add(string.Format(" INSERT INTO {0} (FENTRYID, FACCTPOLICYID, FISDEFAULT, FACCTORGID, FISAUDIT) values ({1}, {2}, '1', {3}, '1') ",

                        "T_FA_ACCTPOLICYORG",
                        key,
                        ((DynamicObject)item["AcctpolicyID"])["Id"].ToString(),
                        item["Id"].ToString()

                        ));
                }
            }


            if (orgAccSqlList.Count > 0)
            {
                Kingdee.BOS.App.Data.DBUtils.ExecuteBatch(this.Context, orgAccSqlList, orgAccSqlList.Count);
            }
        }
    }
}
