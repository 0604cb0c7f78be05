// Stand-in for the Kingdee BOS platform: the base data service: names of base data types (T_META_OBJECTTYPE_L).
using System;
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts.BaseService;

namespace Kingdee.BOS.App.Core
{
    public class BaseDataService : IBaseDataService
    {
        /// <summary>the type's name in the user's language</summary>
        public string GetBaseDataTypeName(Context ctx, string baseDataTypeId)
        {
            List<SqlParam> parameters = new List<SqlParam>
            {
                new SqlParam("@id", DbType.String, baseDataTypeId),
                new SqlParam("@lcid", DbType.Int32, ctx.UserLocale.LCID)
            };
            DataTable table = DBUtils.ExecuteDataSet(ctx, "SELECT FNAME FROM T_META_OBJECTTYPE_L WHERE FID = @id AND FLOCALEID = @lcid", parameters).Tables[0];
            return table.Rows.Count == 0 ? null : Convert.ToString(table.Rows[0][0]);
        }
    }
}
