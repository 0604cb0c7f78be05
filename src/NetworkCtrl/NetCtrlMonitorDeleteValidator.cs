/*
 * Blocks deleting network-control records that another user created less than a configured number
 * of minutes ago. One query loads the user, time and operation description of every record being
 * deleted from T_BAS_NETWORKCTRLRECORDS. Each entity is then matched to its row by Id. The check
 * is off when the configured minimum is 0.
 */
using Kingdee.BOS.Core.Validation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.DataEntity;
using Kingdee.BOS.Core.UI;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.SqlBuilder;
using System.Data;
using Kingdee.BOS.Log;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.ServicePlugIn.NetworkCtrl
{
    /// <summary>
    /// 冲突操作删除校验器
    /// </summary>
    [Description("冲突操作删除校验器")]
    public class NetCtrlMonitorDeleteValidator : AbstractValidator
    {
        /// <summary>
        /// When EntityKey is unset, empty or whitespace, the validator binds to the header entity
        /// "FBillHead"; any other value that is assigned is kept.
        /// </summary>
        public override string EntityKey
        {
            get
            {
                // 如果未设置数据实体，使用表单主体数据实体标识“FBillHead”
                return string.IsNullOrWhiteSpace(base.EntityKey) ? "FBillHead" : base.EntityKey;
            }
            set { base.EntityKey = value; }
        }

        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            // A null context or an empty batch returns without adding errors, so nothing is
            // blocked.
            if (validateContext == null || dataEntities == null || dataEntities.Length == 0)
            {
                return;
            }
            string strSql = "SELECT FID,FUserId,FTIME,FOPERATIONDESC FROM T_BAS_NETWORKCTRLRECORDS";
            List<SqlParam> paramList = new List<SqlParam>();
            // A single record uses a scalar string parameter. Larger batches use one string-array
            // parameter, and GetSqlWithCardinality builds the IN clause for that array.
            if (dataEntities.Length == 1)
            {
                strSql += " WHERE FID=@FID";
                paramList.Add(new SqlParam("@FID", KDDbType.String, dataEntities[0]["Id"]));
            }
            else
            {
                string paramName = StringUtils.GetSqlWithCardinality(dataEntities.Length, "@FID", 2, true);
                strSql += " WHERE FID IN " + paramName;
                paramList.Add(new SqlParam("@FID", KDDbType.StringArray, dataEntities.Select(a => { return a["Id"].GetString(); }).ToArray()));
            }
            var ds = DBUtils.ExecuteDataSet(this.Context, strSql, paramList);
            // If no result table comes back, every record passes.
            if (ds == null || ds.Tables[0] == null)
            {
                return;
            }
            foreach (ExtendedDataEntity dataEntity in dataEntities)
            {
                string id = dataEntity.DataEntity["Id"].GetString();
                // These defaults stand when no row matches the Id. A userId of 0 then skips the
                // time check, so records missing from the table can always be deleted.
                long userId = 0;
                DateTime opTime = DateTime.MinValue;
                string opType = "";
                // This is a linear scan of the result for each entity, and the first row with a
                // matching FID wins.
                foreach (DataRow item in ds.Tables[0].Rows)
                {
                    if (Kingdee.BOS.Util.ObjectUtils.GetString(item["FID"]) == id)
                    {
                        userId = Convert.ToInt64(item["FUserId"]);
                        opTime = Convert.ToDateTime(item["FTIME"]);
                        opType = item["FOPERATIONDESC"].GetString();
                        break;
                    }
                }
                // Only records created by a different user are checked, and only when a nonzero
                // minimum is configured. The current user can always delete their own records.
                if (userId != 0 && userId != Context.UserId && Kingdee.BOS.KDConfiguration.Current.NetCtrlMonitorDeleteMinTime != 0)
                {
                    // For example, with a minimum of 30 minutes, a record created 10 minutes ago
                    // gives 10 < 30 and is rejected. One created 45 minutes ago passes.
                    if ((DateTime.Now - opTime).TotalMinutes < Kingdee.BOS.KDConfiguration.Current.NetCtrlMonitorDeleteMinTime)
                    {
                        validateContext.AddError(dataEntity.DataEntity, new ValidationErrorInfo("", id, dataEntity.DataEntityIndex, dataEntity.RowIndex, id,
                             string.Format(ResManager.LoadKDString("[{0}]网控创建没有超过{1}分钟，不能删除!", "00215142030036050", SubSystemType.BOS), opType, KDConfiguration.Current.NetCtrlMonitorDeleteMinTime),
                             ResManager.LoadKDString("网控删除校验", "00215142030036051", SubSystemType.BOS), ErrorLevel.SysFatalError));
                    }
                }
            }
        }
    }
}
