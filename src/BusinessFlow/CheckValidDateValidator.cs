/*
 * Checks business-flow publish records before save. Each record names an entry form and holds
 * publish rows; each row points to a bill type, a flow version (which carries its flow design) and
 * a begin/end date. Validate passes each record to ValidateDataEntity. That method first requires
 * a bill type on every row when the entry form has a bill type field, then rejects any bill type +
 * version pair used twice, and finally rejects overlapping date ranges among rows that share a
 * bill type and flow design. GetValidateMessage builds the texts, which are joined with semicolons
 * into one error per record.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.ServicePlugIn.BusinessFlow
{
    /// <summary>
    /// 校验同一个表单，不同的流程设计，作用期间不能重叠
    /// </summary>
    internal class CheckValidDateValidator : AbstractValidator
    {
        /// <summary>
        /// 校验执行
        /// </summary>
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            foreach (var dynamicObjectExtend in dataEntities)
            {
                //依次判断每一行数据是否合理        
                var msg = ValidateDataEntity(dynamicObjectExtend.DataEntity);
                // An empty result means the record passed every check, so no error is added for
                // it.
                if (string.IsNullOrWhiteSpace(msg))
                {
                    continue;
                }
                // All messages of one record go into a single error bound to FEntryFormId, with
                // the record Id as key and its Number as the shown title.
                ValidationErrorInfo validationErrorInfo = new ValidationErrorInfo("FEntryFormId", dynamicObjectExtend.DataEntity["Id"].ToString(), dynamicObjectExtend.DataEntityIndex, dynamicObjectExtend.RowIndex, dynamicObjectExtend.DataEntity["Id"].ToString(), msg, dynamicObjectExtend["Number"].ToString(), ErrorLevel.Error);
                validateContext.AddError(dynamicObjectExtend.DataEntity, validationErrorInfo);
            }
        }

        #region 子方法

        /// <summary>
        /// 校验
        /// </summary>
        /// <param name="dynamicObject"></param>
        /// <returns></returns>
        private string ValidateDataEntity(DynamicObject dynamicObject)
        {
            var errors = new List<string>();
            // Runs first, adding into the same list, so missing bill type messages are kept even
            // when the duplicate check below returns early.
            this.ValidateBillType(ref errors, dynamicObject);
            //再获取发布条目进行分组
            var rows = dynamicObject["PublishEntry"] as DynamicObjectCollection;
            //先判断分组的结果里面是否有单据类型+版本 重复配置
            var groupByTypeAndVersion = rows.GroupBy(t => GroupByTypeAndVersion(t));
            // The key is "billTypeId,versionId", with an empty part for a missing reference; e.g.
            // two rows with type A and version V1 both map to "A,V1" and fail here.
            foreach (var g in groupByTypeAndVersion)
            {
                if (g.Count() > 1)
                {
                    var obj = g.First();
                    //所有单据类型、业务版本+生效时间 都配置在一个流程设计上则可以按照日期区分
                    var errorInfo = GetValidateMessage(obj, ResManager.LoadKDString("单据类型={0}，业务流程={1}，版本={2}重复配置。", "002006030025349", SubSystemType.BOS));
                    errors.Add(errorInfo);
                    // Returns on the first duplicate group, so the date overlap check is skipped
                    // and further duplicate groups are not reported.
                    return string.Join(";", errors);
                }
            }
            //判断生成规则是否单据类型 和业务版本相同
            var groupByTypeAndDesign = rows.GroupBy(t => GroupByTypeAndDesign(t));
            // Rows with the same bill type and the same flow design (the version's ProcDefId_Id)
            // may use different versions, so only their dates are checked; single-row groups need
            // no check.
            foreach (var g in groupByTypeAndDesign)
            {
                if (g.Count() > 1)
                {
                    var errorMsg = this.CheckValidData(g);
                    if (!string.IsNullOrWhiteSpace(errorMsg))
                    {
                        errors.Add(errorMsg);
                    }
                }
            }
            return string.Join(";", errors);
        }

        /// <summary>
        /// 格式化 行
        /// </summary>
        private static string GetValidateMessage(DynamicObject row, string formatMessage, string earlierVersionNo = "")
        {
            // Each placeholder starts as a localized "none" text and is replaced only when the
            // matching reference is set.
            string billTypeName = ResManager.LoadKDString("无", "002006030013558", SubSystemType.BOS);
            string designName = ResManager.LoadKDString("无", "002006030013558", SubSystemType.BOS);
            string versionNo = ResManager.LoadKDString("无", "002006030013558", SubSystemType.BOS);
            if (row["FBillTypeId"] != null)
            {
                billTypeName = Convert.ToString(((DynamicObject)row["FBillTypeId"])["Name"]);
            }
            if (row["BFVersionId"] != null)
            {
                designName = Convert.ToString(((DynamicObject)row["BFVersionId"])["Name"]);
                versionNo = Convert.ToString(((DynamicObject)row["BFVersionId"])["NVersion"]);
                // In the overlap message the earlier row's version is put in front, e.g. earlier
                // "1.0" and this row's "2.0" give "1.0,2.0".
                if (!string.IsNullOrWhiteSpace(earlierVersionNo))
                {
                    versionNo = earlierVersionNo + "," + versionNo;
                }
            }
            // Format strings take {0} bill type name, {1} flow name and {2} version text.
            return string.Format(formatMessage, billTypeName, designName, versionNo);
        }

        /// <summary>
        /// 单据头单据类型不能为空
        /// </summary>
        private void ValidateBillType(ref List<string> errors, DynamicObject dynamicObject)
        {
            //获取表单Id，读取单据元数据
            var formId = ((DynamicObject)dynamicObject["EntryFormId"])["Id"].ToString();
            var metaSevice = ServiceHelper.GetService<IMetaDataService>();
            // The entry form's metadata decides whether bill type is required: only forms that
            // contain a BillTypeField trigger the row check below.
            FormMetadata formMetadata = (FormMetadata)metaSevice.Load(this.Context, formId, true);
            //获取业务实体，遍历字段**重要**
            if (formMetadata.BusinessInfo.GetFieldList().Any(t => t is BillTypeField))
            {
                //发布条目
                var rows = dynamicObject["PublishEntry"] as DynamicObjectCollection;
                // Row numbers in the message are 1-based and count every row, not only the failing
                // ones.
                int index = 1;
                foreach (var row in rows)
                {
                    if (row["FBillTypeId"] == null)
                    {
                        errors.Add(string.Format(ResManager.LoadKDString("单据体第{0}行，单据类型不能空", "002006030013561", SubSystemType.BOS), index));
                    }
                    index++;
                }
            }
        }

        /// <summary>
        /// 分组
        /// </summary>
        private static object GroupByTypeAndVersion(DynamicObject t)
        {
            var KeyTypeId = t["FBillTypeId"] == null ? "" : ((DynamicObject)t["FBillTypeId"])["Id"].ToString();//单据类型
            var KeyVersionId = t["BFVersionId"] == null ? "" : ((DynamicObject)t["BFVersionId"])["Id"].ToString();//业务版本
            return KeyTypeId + "," + KeyVersionId;
        }

        /// <summary>
        /// 分组
        /// </summary>
        private static object GroupByTypeAndDesign(DynamicObject t)
        {
            var KeyTypeId = t["FBillTypeId"] == null ? "" : ((DynamicObject)t["FBillTypeId"])["Id"].ToString();//单据类型
            var KeyDesignId = t["BFVersionId"] == null ? "" : ((DynamicObject)t["BFVersionId"])["ProcDefId_Id"].ToString();  //流程设计
            return KeyTypeId + "," + KeyDesignId;
        }

        /// <summary>
        /// 检验业务数据
        /// </summary>
        private string CheckValidData(IGrouping<object, DynamicObject> g)
        {
            //单据日期从低到高排序
            var orderdData = g.OrderBy(t => t["BeginDate"]).ToArray();
            // Sorting by BeginDate means each row i is compared only with rows j that start at or
            // after it; every row needs a BeginDate for the DateTime cast.
            for (int i = 0; i < orderdData.Length - 1; i++)
            {
                DateTime startDate = (DateTime)orderdData[i]["BeginDate"];
                // A missing EndDate means open-ended and is treated as DateTime.MaxValue.
                DateTime endDate = orderdData[i]["EndDate"] == null ? DateTime.MaxValue : (DateTime)orderdData[i]["EndDate"];
                var versionNo = "";
                if (orderdData[i]["BFVersionId"] != null)
                {
                    versionNo = Convert.ToString(((DynamicObject)orderdData[i]["BFVersionId"])["NVersion"]);
                }
                for (int j = i + 1; j < orderdData.Length; j++)
                {
                    DateTime oStartDate = (DateTime)orderdData[j]["BeginDate"];
                    DateTime oEndDate = orderdData[j]["EndDate"] == null ? DateTime.MaxValue : (DateTime)orderdData[j]["EndDate"];
                    // Overlap when j starts inside i's range; e.g. i from day 1 to day 31 and j
                    // from day 15 with no end: day 1 <= day 15 <= day 31, so the message names j
                    // with i's version first.
                    if (startDate <= oStartDate && oStartDate <= endDate)
                    {
                        var errorStr = GetValidateMessage(orderdData[j], ResManager.LoadKDString("单据类型={0}，业务流程={1}，版本：{2}的生效期间有重叠。", "002006030025350", SubSystemType.BOS), versionNo);
                        return errorStr;
                    }
                    // Also an overlap when j ends inside i's range; only the first overlap found
                    // in the group is reported.
                    if (startDate <= oEndDate && oEndDate <= endDate)
                    {
                        var errorStr = GetValidateMessage(orderdData[j], ResManager.LoadKDString("单据类型={0}，业务流程={1}，版本：{2}的生效期间有重叠。", "002006030025350", SubSystemType.BOS), versionNo);
                        return errorStr;
                    }
                }
            }
            // Empty means no overlap was found in this group.
            return string.Empty;
        }

        #endregion
    }
}
