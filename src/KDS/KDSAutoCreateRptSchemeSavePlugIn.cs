/*
 * Validates and post-processes saves of report auto-generation schemes. On save, SaveValidator
 * rejects a scheme whose entry has no filled rows. It also groups entry rows that repeat the same
 * key fields and reports each group once, with its sorted Seq numbers. After the save transaction,
 * EndOperationTransaction serializes the current Context and writes it into
 * T_KDS_AUTOCREATESCHEME.FCONTEXT for every saved scheme id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Util;
using Kingdee.BOS.VerificationHelper;

namespace Kingdee.BOS.App.ServicePlugIn.KDS
{
    /// <summary>
    /// 报表自动生成方案--保存操作
    /// </summary>
    [Description("报表自动生成方案--保存操作")]
    public class KDSAutoCreateRptSchemeSavePlugIn : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// Field keys for the entry collection and its rows. The plain SampleId, AcctBookId and
        /// CurrencyId keys are tested for emptiness. The _Id keys for sample, currency and
        /// accounting policy supply the values compared when looking for duplicate rows.
        /// </summary>
        public const string ENTITY_ORM_KDS_AutoCreateSchemeEntry = "KDS_AutoCreateSchemeEntry";
        public const string ORM_Seq = "Seq";
        public const string ORM_SampleId = "SampleId";
        public const string ORM_SampleId_Id = "SampleId_Id";
        public const string ORM_AcctBookId = "AcctBookId";
        public const string ORM_AcctBookId_Id = "AcctBookId_Id";
        public const string ORM_CurrencyId = "CurrencyId";
        public const string ORM_CurrencyId_Id = "CurrencyId_Id";
        public const string ORM_AcctPolicyId_Id = "AcctPolicyId_Id";

        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            // Base validators are kept; SaveValidator is attached to FBillHead so it receives each
            // saved bill as an ExtendedDataEntity.
            base.OnAddValidators(e);
            SaveValidator saveValidator = new SaveValidator();
            saveValidator.EntityKey = "FBillHead";
            e.Validators.Add(saveValidator);
        }

        /// <summary>
        /// 保存单据时将上下文保存到方案表
        /// </summary>
        /// <param name="e"></param>
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            var dataEntitys = e.DataEntitys;
            // Each saved scheme id becomes one UPDATE statement below.
            IList<long> pkList = dataEntitys.Select(dy => System.Convert.ToInt64(dy["Id"])).ToList<long>();
            const string sql = "UPDATE T_KDS_AUTOCREATESCHEME SET FCONTEXT=@FCONTEXT WHERE FID=@FID";
            List<Kingdee.BOS.App.Data.SqlObject> sqlObjectList = new List<Kingdee.BOS.App.Data.SqlObject>();
            // The Context is serialized once, and the same byte array is bound as FCONTEXT for
            // every saved id.
            byte[] byteVal = Kingdee.BOS.Util.ObjectUtils.GetObjectSream(this.Context); 
            foreach (long id in pkList)
            {
                sqlObjectList.Add(new Kingdee.BOS.App.Data.SqlObject(sql, new List<SqlParam>() 
                { new SqlParam("@FCONTEXT", System.Data.DbType.Binary, byteVal),  new SqlParam("@FID", System.Data.DbType.Int64, id) }));
            }
            // All updates are sent in a single batch call before the base method runs.
            DBUtils.ExecuteBatch(this.Context, sqlObjectList);
            base.EndOperationTransaction(e);
        }

        #region 自定义校验器
        /// <summary>
        /// 保存时的校验器
        /// </summary>
        protected class SaveValidator : AbstractValidator
        {
            public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
            {
                foreach (var dataEntity in dataEntities)
                {
                    // Each bill is validated independently, so errors on one bill do not stop
                    // checks on the others.
                    ValidateSingle(dataEntity, validateContext, ctx);
                }
            }

            private void ValidateSingle(ExtendedDataEntity dataEntity, ValidateContext validateContext, Kingdee.BOS.Context ctx)
            {
                // RptType decides which fields make two rows duplicates: "0" compares sample and
                // currency, "1" also compares accounting policy, and any other value leaves
                // haveChecked null so no duplicate groups are formed.
                string rptType = dataEntity["RptType"].ToString();
                var dataEntry = dataEntity[ENTITY_ORM_KDS_AutoCreateSchemeEntry] as Kingdee.BOS.Orm.DataEntity.DynamicObjectCollection;
                string title = Kingdee.BOS.Resource.ResManager.LoadKDString("生成报表范围", "002006030021222", Kingdee.BOS.Resource.SubSystemType.KDS);
                string msg;
                // A null, empty or all-blank entry raises an error, but only a null collection
                // ends the method; an empty one passes through the loop below without adding
                // anything.
                if (dataEntry == null || dataEntry.Count == 0 ||
                    dataEntry.All(dy => this.CheckEntryRowEmpty(dy)))
                {
                    msg = Kingdee.BOS.Resource.ResManager.LoadKDString("[生成报表范围]未录入任何数据!", "002006030021223", Kingdee.BOS.Resource.SubSystemType.KDS);
                    AddMsg(validateContext, dataEntity, title, msg, "", ErrorLevel.Error);
                    if (dataEntry == null)
                    {
                        return;
                    }
                }
                // lstHaveChecked holds rows already placed in a group or used as a group's anchor,
                // and seqIntGpList holds one Seq list per duplicate group.
                List<Kingdee.BOS.Orm.DataEntity.DynamicObject> lstHaveChecked = new List<Kingdee.BOS.Orm.DataEntity.DynamicObject>();
                List<List<Int32>> seqIntGpList = new List<List<Int32>>();
                foreach (var row in dataEntry.ToList())
                {
                    if (lstHaveChecked.Contains(row))
                    {
                        continue;
                    }
                    // The anchor row is marked before searching, so each row ends up in at most
                    // one group and later rows of the same group are skipped at the Contains
                    // check.
                    lstHaveChecked.Add(row);
                    // A null sample id becomes an empty string and a null currency id becomes 0,
                    // so rows lacking these values compare equal to each other.
                    string sampleId = row[ORM_SampleId_Id] == null ? string.Empty : row[ORM_SampleId_Id].ToString();
                    long cyId = row[ORM_CurrencyId_Id] == null ? 0 : System.Convert.ToInt64(row[ORM_CurrencyId_Id]);
                    Kingdee.BOS.Orm.DataEntity.DynamicObject[] haveChecked = null;
                    if (rptType == "0")
                    {
                        // Collects the other not-yet-grouped rows whose sample id and currency id
                        // equal the anchor row's.
                        haveChecked = dataEntry.Select(tmpRow => new { tmpRow, tmpSampleId = tmpRow[ORM_SampleId_Id] == null ? string.Empty : tmpRow[ORM_SampleId_Id].ToString() })
                                               .Select(a => new { a, tmpCyId = a.tmpRow[ORM_CurrencyId_Id] == null ? 0 : System.Convert.ToInt64(a.tmpRow[ORM_CurrencyId_Id]) })
                                               .Where(a => a .a.tmpRow != row && !lstHaveChecked.Contains(a.a.tmpRow) && a .a.tmpSampleId == sampleId && a.tmpCyId == cyId)
                                               .Select(a => a.a.tmpRow).ToArray();
                    }
                    else if (rptType == "1")
                    {
                        // For type "1" the accounting policy id is also compared, with null read
                        // as 0.
                        long acctPolicyId = row[ORM_AcctPolicyId_Id] == null ? 0 : System.Convert.ToInt64(row[ORM_AcctPolicyId_Id]);
                        haveChecked = dataEntry.Select(tmpRow => new { tmpRow, tmpSampleId = tmpRow[ORM_SampleId_Id] == null ? string.Empty : tmpRow[ORM_SampleId_Id].ToString() })
                                               .Select(a => new { a, tmpCyId = a.tmpRow[ORM_CurrencyId_Id] == null ? 0 : System.Convert.ToInt64(a.tmpRow[ORM_CurrencyId_Id]) })
                                               .Select(a => new { a, tmpAcctPolicyId = a.a.tmpRow[ORM_AcctPolicyId_Id] == null ? 0 : System.Convert.ToInt64(a.a.tmpRow[ORM_AcctPolicyId_Id]) })
                                               .Where(a => a.a.a.tmpRow != row && !lstHaveChecked.Contains(a.a.a.tmpRow) && a.a.a.tmpSampleId == sampleId && a.a.tmpCyId == cyId && a.tmpAcctPolicyId == acctPolicyId)
                                               .Select(a => a.a.a.tmpRow).ToArray();
                    }
                    // No matching row means the anchor is unique, so no group is recorded.
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(haveChecked) || haveChecked.Length <= 0)
                    {
                        continue;
                    }
                    // 覆盖重复数据行，标记已经检查过了，无需再生成错误分组了
                    lstHaveChecked.AddRange(haveChecked);
                    // Example: anchor Seq 4 matching rows with Seq 1 and 3 gives the list [1, 3,
                    // 4] after adding and sorting.
                    var seqList = haveChecked.Select(tmpRow => Convert.ToInt32(tmpRow[ORM_Seq])).ToList();
                    seqList.Add(System.Convert.ToInt32(row[ORM_Seq]));
                    seqList.Sort();
                    seqIntGpList.Add(seqList);
                }
                // One error message is raised per duplicate group, using the template for the
                // report type.
                if (seqIntGpList.Count > 0)
                {
                    msg = string.Empty;
                    if (rptType == "0")
                    {
                        msg = Kingdee.BOS.Resource.ResManager.LoadKDString("[生成报表范围]第{0}行：会计核算体系 核算组织 报表模板 币别相同，分录数据重复!", "002006030021227", Kingdee.BOS.Resource.SubSystemType.KDS);
                    }
                    else if (rptType == "1")
                    {
                        msg = Kingdee.BOS.Resource.ResManager.LoadKDString("[生成报表范围]第{0}行：报表模板 会计核算体系 核算组织 会计政策 币别相同，分录数据重复!", "002006030026185", Kingdee.BOS.Resource.SubSystemType.KDS);
                    }
                    foreach (var itmSeqInts in seqIntGpList)
                    {
                        // The group's Seq values fill {0}, joined with "、". For example, [1, 3, 4]
                        // becomes "1、3、4".
                        var tmpMsg = string.Format(msg, string.Join("、", itmSeqInts));
                        AddMsg(validateContext, dataEntity, title, tmpMsg, "", ErrorLevel.Error);
                    }
                }
            }

            /// <summary>
            /// 检查分录前面3个列是不是全部为空
            /// </summary>
            /// <param name="dy"></param>
            /// <returns></returns>
            private bool CheckEntryRowEmpty(Kingdee.BOS.Orm.DataEntity.DynamicObject dy)
            {
                // Returns true only when sample, account book and currency are all blank; any one
                // filled makes the row count as entered.
                return Kingdee.BOS.Util.ObjectUtils.IsNullOrEmptyOrWhiteSpace(dy[ORM_SampleId])
                    && Kingdee.BOS.Util.ObjectUtils.IsNullOrEmptyOrWhiteSpace(dy[ORM_AcctBookId])
                    && Kingdee.BOS.Util.ObjectUtils.IsNullOrEmptyOrWhiteSpace(dy[ORM_CurrencyId]); ;
            }

            /// <summary>
            /// 添加校验信息
            /// </summary>
            public static void AddMsg(ValidateContext validateContext, ExtendedDataEntity entity, string displayToFieldKey, string id, string title, string msg, ErrorLevel errorLevel = ErrorLevel.Error)
            {
                // The error is keyed to the bill's Id and its entity and row indexes, and is
                // recorded against the bill's DataEntity.
                ValidationErrorInfo errorInfo = new ValidationErrorInfo(displayToFieldKey, entity.DataEntity["Id"].ToString(), entity.DataEntityIndex, entity.RowIndex, id, msg, title, errorLevel);
                validateContext.AddError(entity.DataEntity, errorInfo);
            }

            /// <summary>
            /// 添加校验信息，未指定显示字段时定位到单据编号字段
            /// </summary>
            public static void AddMsg(ValidateContext validateContext, ExtendedDataEntity entity, string title, string msg, string displayToFieldKey = "", ErrorLevel errorLevel = ErrorLevel.Error)
            {
                // When no field key is given, the error is shown on the bill-number field of the
                // form being validated.
                if (Kingdee.BOS.Util.ObjectUtils.IsNullOrEmptyOrWhiteSpace(displayToFieldKey))
                {
                    displayToFieldKey = validateContext.BusinessInfo.GetBillNoField().Key;
                }
                AddMsg(validateContext, entity, displayToFieldKey, entity["Id"].ToString(), title, msg, errorLevel);
            }
        }
        #endregion
    }
}
