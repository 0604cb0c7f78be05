/*
 * Runs after a Save of bill types and does nothing for other operations. It records, per form, the
 * saved type flagged IsDefault, keeping the last one seen for each form. When no saved type is
 * default, it only bumps form versions. Otherwise, for each such form it first evicts the cached
 * data of the rows currently marked default. It then resets FISDEFAULT on the form's other types
 * and finally bumps the form versions through UpdateBillCache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.ServicePlugIn
{
    /// <summary>
    /// 保存单据单据类型
    /// </summary>
    public class BillTypeSavePlugIn : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// 界面交互为保存时
        /// </summary>
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            if (this.FormOperation.Operation.Equals("Save", StringComparison.OrdinalIgnoreCase))
            {
                // An empty batch returns before any cache or table work.
                if (e.DataEntitys.Length < 1)  // 没有数据可以修改
                {
                    return;
                }
                string formId = "";   // 单据形态
                string billTypeId = "";
                Dictionary<string, string> defBillTypeIds = new Dictionary<string, string>();
                foreach (var item in e.DataEntitys)          // 获取出需要更新的业务对象
                {
                    // Only default-flagged entities fill defBillTypeIds. formId and billTypeId
                    // keep the values of the last one seen.
                    var isDefault = Convert.ToBoolean(item["IsDefault"]);
                    if (isDefault)
                    {
                        formId = item["BillFormID_Id"].ToString();
                        // 这个是单子的 ID
                        billTypeId = item["Id"].ToString();
                        defBillTypeIds[formId] = billTypeId;
                    }
                }

                // Both staying blank means no saved entity was default, so only the form versions
                // are bumped.
                if (string.IsNullOrWhiteSpace(formId) || string.IsNullOrWhiteSpace(billTypeId))
                {
                    this.UpdateBillCache(e.DataEntitys);
                    return;
                }
                foreach (var defBillType in defBillTypeIds)
                {
                    // 维护缓存
                    this.ClearDefBillTypeCache(e.DataEntitys, defBillType.Key);
                    // For example, form F with types T1 (new default) and T2 leaves T1 flagged and
                    // sets T2 to 0.
                    var sql = "UPDATE T_BAS_BILLTYPE SET FISDEFAULT = 0 WHERE FBILLFORMID=@BillFormID AND FBILLTYPEID <> @DefBillTypeID";
                    var objs = new List<SqlParam>();
                    objs.Add(new SqlParam("@BillFormID", System.Data.DbType.String, defBillType.Key));
                    objs.Add(new SqlParam("@DefBillTypeID", System.Data.DbType.String, defBillType.Value));
                    DBService dbService = new DBService();
                    dbService.Execute(this.Context, sql, objs);
                }
                this.UpdateBillCache(e.DataEntitys);
            }
        }

        private void ClearDefBillTypeCache(DynamicObject[] DataEntity, string formId)
        {
            if (DataEntity == null || DataEntity.Length == 0)
            {
                return;
            }
            // The first entity's type is used to clear the cache for every default bill type Id
            // found.
            DynamicObjectType dynamicObjectType = DataEntity[0].DynamicObjectType;
            // FISDEFAULT is compared with the string '1', and rows with a blank FBILLTYPEID are
            // skipped below.
            string sql = "SELECT FBILLTYPEID FROM T_BAS_BILLTYPE WHERE FISDEFAULT='1' AND FBILLFORMID=@BillFormID ";
            List<SqlParam> paras = new List<SqlParam>() { new SqlParam("@BillFormID", KDDbType.String, formId) };
            List<string> ids = new List<string>();
            DBService dbService = new DBService();
            using (IDataReader dataReader = dbService.ExecuteReader(this.Context, sql, paras))
            {
                while (dataReader.Read())
                {
                    object billTypeId = dataReader[0];
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(billTypeId))
                    {
                        ids.Add(billTypeId.ToString());
                    }
                }
            }
            BusinessDataService businessDataService = new BusinessDataService();
            businessDataService.ClearCache(this.Context, dynamicObjectType, ids);
        }

        /// <summary>
        /// Shares the Id-to-form lookup of the audit plug-in but has no type-level cache clearing.
        /// </summary>
        private void UpdateBillCache(DynamicObject[] DataEntitys)
        {
            object[] ids = new object[DataEntitys.Length];
            for (int i = 0; i < DataEntitys.Length; i++)
            {
                ids[i] = DataEntitys[i]["Id"];
            }
            if (ids.Length < 1)
            {
                return;
            }
            StringBuilder sql = new StringBuilder();
            StringBuilder sb = new StringBuilder();
            foreach (object obj in ids)
            {
                sb.AppendFormat(",'{0}'", obj.ToString().Replace("'", "''"));
            }
            // DISTINCT in the query already yields each owning form once, so no further
            // de-duplication is done.
            sql.AppendFormat("SELECT DISTINCT FBILLFORMID FROM T_BAS_BILLTYPE WHERE FBILLTYPEID IN ({0})", sb.ToString().Substring(1));
            DBService dbService = new DBService();
            DataTable dt = dbService.ExecuteDataSet(this.Context, sql.ToString()).Tables[0];
            // 更新对应主体缓存
            // 主体批量处理 update
            List<string> formIds = new List<string>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    formIds.Add(dr["FBILLFORMID"].ToString());
                }
                if (formIds.Count > 0)
                {
                    FormDBUtils.UpdateFormTypeVersion(formIds.ToArray(), this.Context);  // 审核、反审核单据类型安全 专用
                }
            }
        }
    }
}
