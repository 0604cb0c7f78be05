// Stand-in for the Kingdee BOS platform: the assistant data service.
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core
{
    /// <summary>other values of the same category (T_BAS_ASSISTANTDATAENTRY) with the same name or number</summary>
    public class AssistantDataService : IAssistantDataService
    {
        public int IsExistSameName(Context ctx, DynamicObject dataEntity)
        {
            DataTable rows = Others(ctx, dataEntity, "FDATAVALUE", dataEntity["DataValue"]);
            if (rows.Rows.Count == 0)
            {
                return 0;
            }
            foreach (DataRow row in rows.Rows)
            {
                if (System.Convert.ToString(row["FFORBIDSTATUS"]) != "B")
                {
                    return 1;
                }
            }
            return 2;
        }

        public bool IsExistSameCode(Context ctx, DynamicObject dataEntity)
        {
            return Others(ctx, dataEntity, "FNUMBER", dataEntity["Number"]).Rows.Count > 0;
        }

        /// <summary>the other values of the entity's category whose column holds the value</summary>
        private static DataTable Others(Context ctx, DynamicObject dataEntity, string column, object value)
        {
            DynamicObject category = dataEntity["FId"] as DynamicObject;
            List<SqlParam> parameters = new List<SqlParam>
            {
                new SqlParam("@value", DbType.String, value),
                new SqlParam("@category", DbType.Object, category == null ? dataEntity["FId_Id"] : category["Id"]),
                new SqlParam("@entryId", DbType.Object, dataEntity["Id"] ?? 0)
            };
            string sql = string.Format("SELECT FENTRYID, FFORBIDSTATUS FROM T_BAS_ASSISTANTDATAENTRY WHERE {0} = @value AND FID = @category AND FENTRYID <> @entryId", column);
            return DBUtils.ExecuteDataSet(ctx, sql, parameters).Tables[0];
        }
    }
}
