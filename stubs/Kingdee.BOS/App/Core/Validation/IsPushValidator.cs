// Stand-in for the Kingdee BOS platform: the check that the platform adds to a bill's save and delete: a row that was
// pushed down (a row of T_BF_INSTANCEENTRY has it as source) can't be removed.
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Validation;

namespace Kingdee.BOS.App.Core.Validation
{
    public class IsPushValidator : AbstractValidator
    {
        public IsPushValidator()
        {
            EntityKey = "FBillHead";
        }

        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            string table = validateContext.BusinessInfo.GetDynamicObjectType().TableName;
            foreach (ExtendedDataEntity dataEntity in dataEntities)
            {
                List<SqlParam> parameters = new List<SqlParam>
                {
                    new SqlParam("@table", DbType.String, table),
                    new SqlParam("@id", DbType.String, System.Convert.ToString(dataEntity["Id"]))
                };
                DataTable targets = DBUtils.ExecuteDataSet(ctx, "SELECT FTTABLENAME, FTID FROM T_BF_INSTANCEENTRY WHERE FSTABLENAME = @table AND FSID = @id", parameters).Tables[0];
                if (targets.Rows.Count > 0)
                {
                    validateContext.AddError(dataEntity.DataEntity, new ValidationErrorInfo("", System.Convert.ToString(dataEntity["Id"]), dataEntity.DataEntityIndex, dataEntity.RowIndex, "IsPush",
                        string.Format("已下推到{0}（{1}），不能删除。", targets.Rows[0][0], targets.Rows[0][1]), dataEntity.BillNo, ErrorLevel.Error));
                }
            }
        }
    }
}
