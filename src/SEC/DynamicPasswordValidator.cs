/*
 * Reports a fatal error for each card in the batch that the database shows as bound, with binding
 * status 'B' in T_SEC_DynamicPassword. Entities are keyed by their Id text. All ids are checked in
 * one IN query, and each returned id is matched back to its entity to build a message naming the
 * card's SerialNumber.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.ServicePlugIn.SEC
{
    /// <summary>
    /// 动态密码卡校验器
    /// </summary>
    public class DynamicPasswordValidator : AbstractValidator
    {
        /// <summary>
        /// 校验动态密码卡
        /// </summary>
        /// <param name="dataEntities"></param>
        /// <param name="validateContext"></param>
        /// <param name="ctx"></param>
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            // Key is the entity's Id as text, and the same text is compared with the FID strings
            // read back from the query.
            var entityDic = new Dictionary<string, ExtendedDataEntity>();

            if (ObjectUtils.IsNullOrEmpty(dataEntities))
                return;

            foreach (var dataEntity in dataEntities)
            {
                // Dictionary.Add throws ArgumentException on a repeated key, so two entities with
                // the same Id in one batch stop validation.
                entityDic.Add(dataEntity["Id"].ToString(), dataEntity);
            }

            // For ids 101 and 102 this sends "101,102", so one query covers the whole batch.
            var ids = GetHasUsedIdList(string.Join(",", entityDic.Keys));

            foreach (KeyValuePair<string, ExtendedDataEntity> item in entityDic)
            {
                // The match is on text, so "101" from the database finds the entity whose Id
                // converts to "101".
                if (ids.Contains(item.Key))
                {
                    // SerialNumber must be present, or ToString throws.
                    var serialNumber = item.Value["SerialNumber"].ToString();
                    var errorMsg = string.Format(
                        ResManager.LoadKDString("卡号为“{0}”的动态密码卡已绑定用户，请先取消绑定！", "002006030024294", SubSystemType.BOS),
                        serialNumber);
                    validateContext.AddError(dataEntities,
                        new ValidationErrorInfo(serialNumber, item.Key, item.Value.DataEntityIndex, item.Value.RowIndex, item.Key, errorMsg, serialNumber, ErrorLevel.FatalError));
                }
            }
        }

        /// <summary>
        /// 获取已使用的Id列表
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private List<string> GetHasUsedIdList(string id)
        {
            List<string> list = new List<string>();
            // Keeps only the parts that parse as long; for example "101,abc,102" becomes
            // "101,102", so only numeric text is placed in the IN list.
            var safeIds = string.Join(",", (id ?? string.Empty).Split(',').Where(x => { long value; return long.TryParse(x, out value); }));
            // When no part is numeric, the query is skipped and no entity is reported.
            if (safeIds == "")
            {
                return list;
            }
            var sql = string.Format("select FID from T_SEC_DynamicPassword where FID in ({0}) and FBINDINGSTATUS='B'", safeIds);
            using (IDataReader dataReader = DBUtils.ExecuteReader(this.Context, sql))
            {
                while (dataReader.Read())
                {
                    list.Add(DBReaderUtils.GetValue<string>(dataReader, 0));
                }
            }

            return list;
        }
    }
}
